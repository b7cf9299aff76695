/*
 * Charts task workload as a whole percentage; for example, a workload of 0.456 becomes 45.6 and
 * rounds to 46.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class TrackedWorkload: TrackedVariable
{
    public override string getName()
    {
        return StringList.get("tracked_variable_workload");
    }

    public override Texture2D getIcon()
    {
        return GlobalResources.getIcon(Icon.Tasks);
    }

    public override int getValue()
    {
        return Mathf.RoundToInt(100f * TaskManager.CurrentInstance.getWorkLoad());
    }
}
}
