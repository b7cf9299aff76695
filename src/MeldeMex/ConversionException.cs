/*
 * Carries the target type and the offending text so that Message names both, e.g. "Value 'x' can
 * not be converted to type: Vector3".
 */
using System;

namespace MeldeMex {
public class ConversionException : Exception {
    private Type mType;
    private string mValue;

    public ConversionException(Type type, string value) {
        mType = type;
        mValue = value;
    }

    public override string Message {
        get {
            return "Value '" + mValue + "' can not be converted to type: " + mType.Name;
        }
    }
}

}
