/*
 * Sets its GameObject active in Awake by matching the current build type against two lists; a
 * match in DeactiveOnBuilds overrides one in ActiveOnBuilds, and a type in neither list leaves the
 * object inactive.
 */
using UnityEngine;
using Common;

public class ActivateOnAppropriateBuild : MonoBehaviour
{
    public BuildVersions.Types[] ActiveOnBuilds;
    public BuildVersions.Types[] DeactiveOnBuilds;

    void Awake()
    {
        bool result = false;
        foreach (BuildVersions.Types type in ActiveOnBuilds)
        {
            if (SingletonMonoBehaviour<BuildVersions>.Instance.CurrentType == type)
            {
                result = true;
                break;
            }
        }
        foreach (BuildVersions.Types type in DeactiveOnBuilds)
        {
            if (SingletonMonoBehaviour<BuildVersions>.Instance.CurrentType == type)
            {
                result = false;
                break;
            }
        }
        gameObject.SetActive(result);
    }
}
