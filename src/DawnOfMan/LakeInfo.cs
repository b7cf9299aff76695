/*
 * Holds an integer grid position and size that are set in the constructor and read through
 * getters, with no validation.
 */
using System.Security.Cryptography ;

using UnityEngine ;

using MeldeMex ;

namespace DawnOfMan
{
public class LakeInfo {
	private Vector2i mPosition ;
	private Vector2i mSize ;
	
	public LakeInfo( Vector2i position ,  Vector2i size ) {
		mPosition = position ;
		
		mSize = size ;
	}
	
	public Vector2i getPosition() {
		return mPosition ;
	}

	public Vector2i getSize() {
		return mSize ;
	}
}
}
