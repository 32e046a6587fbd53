// Stand-in for FXMaker's effect components NcCurveAnimation, NcUvAnimation, NcSpriteAnimation and Delay: each keeps the time elapsed since it (re)started.
using UnityEngine;

public abstract class NcEffectTime : MonoBehaviour
{
    public float ElapsedTime;

    void Update() { ElapsedTime += Time.deltaTime; }
}

public class NcCurveAnimation : NcEffectTime
{
    public void ResetAnimation() { ElapsedTime = 0f; }
}

public class NcUvAnimation : NcEffectTime
{
    public void ResetAnimation() { ElapsedTime = 0f; }
}

public class NcSpriteAnimation : NcEffectTime
{
    public void ResetAnimation() { ElapsedTime = 0f; }
}

public class Delay : NcEffectTime
{
    public void Reset() { ElapsedTime = 0f; }
}
