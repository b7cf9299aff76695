/*
 * Holds the deposit prototypes and a height band that defaults to 0 to 20, and passes onValidate
 * down to each prototype.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	[Serializable]
	public class DepositParameters
	{
		public DepositPrototypeParameters[] Prototypes;
		public float MinHeight = 0.0f;
		public float MaxHeight = 20.0f;

		public DepositParameters()
		{
		}

		public void onValidate()
		{
			foreach (DepositPrototypeParameters prototype in Prototypes)
			{
				prototype.onValidate();
			}
		}
	}
}
