/*
 * Holds a 2D position, direction and radius that are set once in the constructor and only read
 * afterwards; the direction is not normalized and the radius is not checked.
 */
using System.Security.Cryptography ;

using UnityEngine ;

using MeldeMex ;

namespace DawnOfMan
{
public class FordInfo {
	private Vector2 mPosition ;
	private Vector2 mDirection ;
	private float mRadius ;
	
	public FordInfo( Vector2 position , Vector2 direction , float radius ) {
		mPosition = position ;
		mDirection = direction ;
		mRadius = radius ;
	}
	
	public Vector2 getPosition() {
		return mPosition ;
	}
	
	public Vector2 getDirection() {
		return mDirection ;
	}
	
	public float getRadius() {
		return mRadius ;
	}
}
}
