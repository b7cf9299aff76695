/*
 * Extends the generic user with a display name fixed at construction, which getName returns
 * unchanged.
 */
using UnityEngine;

namespace MeldeMex {
using static BaseTypeUtil;

public class UserSteam : UserGeneric {
    private string mName;

    public UserSteam(string name, string[] registeredFolders) : base(registeredFolders) {
        mName = name;
    }

    override public string getName() {
        return mName;
    }
}

}
