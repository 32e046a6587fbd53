// Stand-in for FXMaker's effect components NcCurveAnimation, NcUvAnimation, NcSpriteAnimation and Delay: each keeps the time elapsed since it (re)started.
using UnityEngine;

public class NcCurveAnimation : MonoBehaviour
{
    public float ElapsedTime;

    void Update() { ElapsedTime += Time.deltaTime; }

    public void ResetAnimation() { ElapsedTime = 0f; }
}

public class NcUvAnimation : MonoBehaviour
{
    public float ElapsedTime;

    void Update() { ElapsedTime += Time.deltaTime; }

    public void ResetAnimation() { ElapsedTime = 0f; }
}

public class NcSpriteAnimation : MonoBehaviour
{
    public float ElapsedTime;

    void Update() { ElapsedTime += Time.deltaTime; }

    public void ResetAnimation() { ElapsedTime = 0f; }
}

public class Delay : MonoBehaviour
{
    public float ElapsedTime;

    void Update() { ElapsedTime += Time.deltaTime; }

    public void Reset() { ElapsedTime = 0f; }
}
