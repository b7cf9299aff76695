/*
 * Holds two Hermite splines and an optional lake center; the constructor stores them as given,
 * with no checks.
 */
using System.Security.Cryptography ;

using UnityEngine ;

using MeldeMex ;

namespace DawnOfMan
{
public class BankDefinition {
	public HermiteSpline Spline1 ;
	public HermiteSpline Spline2 ;
	public Vector3? LakeCenter = null ;
	
	public BankDefinition( HermiteSpline spline1 , HermiteSpline spline2 , Vector3? lakeCenter ) {
		Spline1 = spline1 ;
		Spline2 = spline2 ;
		LakeCenter = lakeCenter ;
	}
}
}
