/*
 * Holds a primary and an optional alternate Unity key code for one input action, stores them as a
 * comma-joined string, and polls Unity's Input to read them. isActive reports a key that went down
 * this frame, isDown a key being held, and getAxis combines two bindings into -1, 0 or 1.
 * getDescription and keyCodeToString build display text, looking up some key names through
 * StringList. isValidKey limits which keys a binding may use.
 */
using UnityEngine;
using System;

namespace MeldeMex
{
public class Binding : StringSerializable
{
	/// <summary>
	/// Leaves both codes at their default, KeyCode.None, so that fromString can fill the binding in
	/// afterwards.
	/// </summary>
	public Binding()
	{
	}
	
	/// <summary>
	/// An altKeyCode of None means the binding has no alternate key, and the polling methods then
	/// skip it.
	/// </summary>
	public Binding(KeyCode keyCode, KeyCode altKeyCode = KeyCode.None)
	{
		mKeyCode = keyCode;
		mAltKeyCode = altKeyCode;
	}
	
	public KeyCode getKeyCode()
	{
		return mKeyCode;
	}
	
	public KeyCode getAltKeyCode()
	{
		return mAltKeyCode;
	}
	
	// Binding set/gets
	public void setKeyCode(KeyCode keyCode)
	{
		mKeyCode = keyCode;
	}
	
	public void setAltKeyCode(KeyCode keyCode)
	{
		mAltKeyCode = keyCode;
	}
	
	public string toString()
	{
		// Writes the two enum names joined by a comma, for example "Space,None"; fromString reads
		// this exact form back.
		return (mKeyCode + "," + mAltKeyCode);
	}
	
	public void fromString(string str)
	{
		// Only the first two parts are read and any extra parts are ignored. A string without a
		// comma makes keys[1] throw, and a name that is not a KeyCode member makes Enum.Parse
		// throw.
		string[] keys = str.Split(',');
		mKeyCode = (KeyCode)Enum.Parse(typeof(KeyCode), keys[0]);
		mAltKeyCode = (KeyCode)Enum.Parse(typeof(KeyCode), keys[1]);
	}
	
	/// <summary>
	/// Uses GetKeyDown, so this is true only in the single frame the key goes down; isDown below
	/// uses GetKey and is true every frame the key is held.
	/// </summary>
	public bool isActive()
	{
		// A None slot is skipped so that an unset key never counts as pressed.
		if(mKeyCode != KeyCode.None)
		{
			if(Input.GetKeyDown(mKeyCode))
			{
				return true;
			}
		}
		
		if(mAltKeyCode != KeyCode.None)
		{
			if(Input.GetKeyDown(mAltKeyCode))
			{
				return true;
			}
		}
		
		return false;
	}
	
	public bool isDown()
	{
		if(mKeyCode != KeyCode.None)
		{
			if(Input.GetKey(mKeyCode))
			{
				return true;
			}
		}
		
		if(mAltKeyCode != KeyCode.None)
		{
			if(Input.GetKey(mAltKeyCode))
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// The negative binding is tested first, so holding both keys gives -1.0 rather than cancelling
	/// to 0. Holding only the positive key gives 1.0.
	/// </summary>
	public static float getAxis(Binding negative, Binding positive)
	{
		if(negative.isDown())
		{
			return -1.0f;
		}
		
		if(positive.isDown())
		{
			return 1.0f;
		}
		
		return 0.0f;
	}

	public string getDescription()
	{
		// For example, LeftArrow with an alternate of Alpha1 gives the "arrow_left" string
		// followed by ", 1".
		string desc = keyCodeToString(mKeyCode);
		if(mAltKeyCode != KeyCode.None)
		{
			desc += ", " + keyCodeToString(mAltKeyCode);
		}
		
		return desc;
	}

	/// <summary>
	/// Named keys get a localised StringList text and a few symbol keys get a literal character.
	/// Top-row digits become the digit, and every other key falls back to its enum name.
	/// </summary>
	public static string keyCodeToString(KeyCode keyCode)
	{
		if(keyCode == KeyCode.KeypadEnter)
		{
			return StringList.get("keypad_enter");
		}
		else if(keyCode == KeyCode.KeypadMinus)
		{
			return StringList.get("keypad_minus");
		}
		else if(keyCode == KeyCode.KeypadPlus)
		{
			return StringList.get("keypad_plus");
		}
		else if(keyCode == KeyCode.Plus)
		{
			return "+";
		}
		else if(keyCode == KeyCode.Minus)
		{
			return "-";
		}
		
		else if(keyCode == KeyCode.UpArrow)
		{
			return StringList.get("arrow_up");
		}
		else if(keyCode == KeyCode.DownArrow)
		{
			return StringList.get("arrow_down");
		}
		else if(keyCode == KeyCode.LeftArrow)
		{
			return StringList.get("arrow_left");
		}
		else if(keyCode == KeyCode.Delete)
		{
			return StringList.get("delete");
		}
		else if(keyCode == KeyCode.Backspace)
		{
			return StringList.get("backspace");
		}
		else if(keyCode == KeyCode.Space)
		{
			return StringList.get("space");
		}
		else if(keyCode == KeyCode.Return)
		{
			return StringList.get("return");
		}
		else if(keyCode == KeyCode.RightArrow)
		{
			return StringList.get("arrow_right");
		}
		else if(keyCode == KeyCode.LeftBracket)
		{
			return "[";
		}
		else if(keyCode == KeyCode.RightBracket)
		{
			return "]";
		}

		else if(keyCode == KeyCode.Escape)
		{
			return StringList.get("escape");
		}
		else if(keyCode >= KeyCode.Alpha0 && keyCode <= KeyCode.Alpha9)
		{
			// Alpha0 to Alpha9 are consecutive enum values, so Alpha7 minus Alpha0 gives "7".
			// Keypad digits are not caught here and show as "Keypad7".
			return ((int)keyCode - (int)KeyCode.Alpha0).ToString();
		}
		else
		{
			return keyCode.ToString();
		}
	}
	
	/// <summary>
	/// The range tests rely on consecutive enum values. Only F1 to F8 pass, so F9 returns false,
	/// and so do Escape and any key not listed.
	/// </summary>
	public static bool isValidKey(KeyCode code)
	{
		if(code >= KeyCode.Alpha0 && code <= KeyCode.Alpha9)
		{
			return true;
		}
		else if(code >= KeyCode.A && code <= KeyCode.Z)
		{
			return true;
		}
		else if(code >= KeyCode.Keypad0 && code <= KeyCode.Keypad9)
		{
			return true;
		}
		else if(code >= KeyCode.F1 && code <= KeyCode.F8)
		{
			return true;
		}
		else if(code == KeyCode.Return)
		{
			return true;
		}
		else if(code == KeyCode.KeypadEnter)
		{
			return true;
		}
		else if(code == KeyCode.KeypadMinus)
		{
			return true;
		}
		else if(code == KeyCode.KeypadPlus)
		{
			return true;
		}
		else if(code == KeyCode.LeftBracket)
		{
			return true;
		}
		else if(code == KeyCode.RightBracket)
		{
			return true;
		}
		else if(code == KeyCode.Delete)
		{
			return true;
		}
		else if(code == KeyCode.Backspace)
		{
			return true;
		}
		else if(code == KeyCode.Space)
		{
			return true;
		}
		else if(code == KeyCode.DownArrow)
		{
			return true;
		}
		else if(code == KeyCode.LeftArrow)
		{
			return true;
		}
		else if(code == KeyCode.RightArrow)
		{
			return true;
		}
		else if(code == KeyCode.UpArrow)
		{
			return true;
		}
		else if(code == KeyCode.Plus)
		{
			return true;
		}
		else if(code == KeyCode.Minus)
		{
			return true;
		}
		else if(code == KeyCode.Tab)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
		
	/// <summary>
	/// These fields are public, so code can set them directly without the setters.
	/// </summary>
	public KeyCode mKeyCode;
	public KeyCode mAltKeyCode;
}

}
