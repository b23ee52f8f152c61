// Stand-in for the iTween path plug-in: PutOnPath places an object at a fraction of a path's length.
using UnityEngine;

public class iTween
{
    public static void PutOnPath(GameObject target, Vector3[] path, float percent)
    {
        float total = 0;
        for (int i = 1; i < path.Length; i++) total += (path[i] - path[i - 1]).magnitude;
        float left = System.Math.Clamp(percent, 0f, 1f) * total;
        for (int i = 1; i < path.Length; i++)
        {
            float length = (path[i] - path[i - 1]).magnitude;
            if (left <= length || i == path.Length - 1)
            {
                target.transform.position = length == 0 ? path[i] : Vector3.MoveTowards(path[i - 1], path[i], left);
                return;
            }
            left -= length;
        }
    }
}
