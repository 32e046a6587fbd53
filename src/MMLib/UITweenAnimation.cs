/*
 * Drives one UI tween on its own RectTransform, moving its anchored position, local scale or size
 * between From and To with DOTween, eased by a shared curve asset. A call snaps the value to the
 * starting end, kills earlier tweens on that target, then tweens after Delay and sets IsComplete
 * when done; reverse swaps the two ends. Group and IsComplete let a controller start several
 * tweens together and poll for their end.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MMLib
{
    /// <summary>
    /// UI Tween 表現
    /// </summary>
    public class UITweenAnimation : MonoBehaviour
    {
        public enum UITweenType
        {
            AnchoredPosition,
            Scale,
            Size
        }

        public UIAnimationCurveObject Curve;
        public UITweenType TweenType;
        public Vector2 From;
        public Vector2 To;
        public float Delay;
        /// <summary>
        /// Tag the controller matches to choose which tweens a call starts or resets.
        /// </summary>
        public int Group;
        /// <summary>
        /// 改掉Curve的時間
        /// </summary>
        public float ReplaceTime;

        RectTransform _rect;
        /// <summary>
        /// Cleared when DoTween starts and set by the tween's completion callback, so it stays
        /// false while a tween runs or waits out its Delay.
        /// </summary>
        [HideInInspector]
        public bool IsComplete = false;

        public void ResetPosition(bool reverse = false)
        {
            if (_rect == null)
                _rect = GetComponent<RectTransform>();
            // Sets the value that TweenType drives, as DoTween snaps it before a play.
            if (TweenType == UITweenType.Scale)
                transform.localScale = reverse ? new Vector3(To.x, To.y, 1f) : new Vector3(From.x, From.y, 1f);
            else if (TweenType == UITweenType.Size)
                _rect.sizeDelta = reverse ? To : From;
            else
                _rect.anchoredPosition = reverse ? To : From;
        }

        /// <summary>
        /// 執行開始
        /// </summary>
        /// <param name="reverse">是否反轉執行</param>
        /// <param name="onComplete">執行完畢callback</param>
        public void DoTween(bool reverse = false, System.Action onComplete = null)
        {
            if (_rect == null)
                _rect = GetComponent<RectTransform>();
            // Zero means the curve asset's time is used; any other value overrides it, so a
            // ReplaceTime of 0.5 gives a half-second tween.
            var tweenTime = ReplaceTime == 0f ? Curve.Time : ReplaceTime;
            IsComplete = false;
            if (TweenType == UITweenType.AnchoredPosition)
            {
                _rect.anchoredPosition = reverse ? To : From;
                // Killing earlier tweens on this target keeps a new call from fighting a tween
                // still in progress.
                _rect.DOKill();
                _rect.DOAnchorPos(reverse ? From : To, tweenTime).SetDelay(Delay).SetEase(Curve.AnimationCurve).OnComplete(() => { IsComplete = true; if (onComplete != null) onComplete(); });
            }
            else if (TweenType == UITweenType.Scale)
            {
                transform.localScale = reverse ? new Vector3(To.x, To.y, 1f) : new Vector3(From.x, From.y, 1f);
                transform.DOKill();
                transform.DOScale(reverse ? new Vector3(From.x, From.y, 1f) : new Vector3(To.x, To.y, 1f), tweenTime).SetDelay(Delay).SetEase(Curve.AnimationCurve).OnComplete(() => { IsComplete = true; if (onComplete != null) onComplete(); });
            }
            else if (TweenType == UITweenType.Size)
            {
                _rect.sizeDelta = reverse ? To : From;
                _rect.DOKill();
                _rect.DOSizeDelta(reverse ? From : To, tweenTime).SetDelay(Delay).SetEase(Curve.AnimationCurve).OnComplete(() => { IsComplete = true; if (onComplete != null) onComplete(); });
            }
        }
    }
}
