/*
 * Plays or resets, as one set, all UITweenAnimation children that share a Group id, then fires one
 * callback once Update sees every tween in that group report IsComplete. Only one group is tracked
 * at a time: a new play or reset replaces it.
 */
using MMLib;
using UnityEngine;
using UnityEngine.UI;

namespace MMLib
{
    public class UITweenAnimationController : MonoBehaviour
    {
        UITweenAnimation[] _tweenGroup;
        System.Action _onComplete;
        int _runningGroup = 0;
        bool _isRunning = false;

        public int GroupId;
        public bool Reverse;

        public void PlayTweenAnimation(int groupId, bool reverse = false, System.Action onComplete = null)
        {
            // Children are looked up once and cached, so tween components added later are not
            // included.
            if (_tweenGroup == null)
                _tweenGroup = GetComponentsInChildren<UITweenAnimation>();

            _onComplete = onComplete;
            _runningGroup = groupId;
            _isRunning = true;
            for (int i = 0; i < _tweenGroup.Length; i++)
            {
                // The tweens get no callback of their own; completion is found by polling in
                // Update.
                if (_tweenGroup[i].Group == groupId)
                    _tweenGroup[i].DoTween(reverse);
            }
        }

        public void ResetPosition(int groupId, bool reverse = false)
        {
            if (_tweenGroup == null)
                _tweenGroup = GetComponentsInChildren<UITweenAnimation>();

            _runningGroup = groupId;
            // Resetting ends any pending completion check for the previous play.
            _isRunning = false;
            for (int i = 0; i < _tweenGroup.Length; i++)
            {
                if (_tweenGroup[i].Group == groupId)
                    _tweenGroup[i].ResetPosition(reverse);
            }
        }

        private void Update()
        {
            //判斷元件都動畫完畢
            if (_isRunning && _onComplete != null)
            {
                var isRightComplete = true;
                for (int i = 0; i < _tweenGroup.Length; i++)
                {
                    if (_tweenGroup[i].Group == _runningGroup && !_tweenGroup[i].IsComplete)
                    {
                        isRightComplete = false;
                        break;
                    }
                }
                // A group with no matching tweens counts as complete, so its callback fires on the
                // next frame.
                if (isRightComplete)
                {
                    _onComplete();
                    _onComplete = null;
                    _isRunning = false;
                }
            }
        }

        [Button]
        void TestPlay()
        {
            PlayTweenAnimation(GroupId, Reverse);
        }
    }
}
