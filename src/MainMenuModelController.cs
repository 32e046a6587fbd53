/*
 * Drives a menu model's Animator through three integer states set on its "state" parameter. Tap
 * moves state 1 to 2, then counts further taps to play emote triggers and finally moves to state
 * 3. Update runs a countdown for state 2 or 3, and Reset returns to state 1 when it runs out.
 */
using UnityEngine;

public class MainMenuModelController : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private Animator _animator;

    private int currentIdleState = 1;

    /// <summary>
    /// Both timers are overwritten by Tap before their state is entered (4 for state 2, 5 for state
    /// 3), so these initial values are not used on that path.
    /// </summary>
    private float dieCD = 3;
    private float readyCD = 3;
    #endregion

    #region Unity lifecycle
    // Start is called before the first frame update
    void Start()
    {
        SetState(currentIdleState);
    }

    // Update is called once per frame
    void Update()
    {
        // A timer counts down once per frame while it is above zero; on the first frame it is zero
        // or less, Reset runs.
        if (currentIdleState == 3)
        {
            if (dieCD > 0)
            {
                dieCD -= Time.deltaTime;
            }
            else
            {
                Reset();
            }
        }

        if (currentIdleState == 2)
        {
            if (readyCD > 0)
            {
                readyCD -= Time.deltaTime;
            }
            else
            {
                Reset();
            }
        }
    }
    #endregion

    #region Public methods
    public void Tap()
    {
        // There is no case 3, so taps in state 3 do nothing until its timer ends.
        switch (currentIdleState)
        {
            case 1:
                currentIdleState = 2;
                SetState(currentIdleState);
                readyCD = 4;
                break;
            case 2:
                // Each tap in state 2 restarts its timeout. The tap that entered state 2 is not
                // counted: taps 1 to 3 play emo1, taps 4 to 9 pick an emote at random, and tap 10
                // enters state 3.
                readyCD = 4;
                triggerState++;
                if (triggerState < 4)
                {
                    SetTrigger("emo1");
                }
                else if (triggerState < 10)
                {
                    // The integer Range excludes its upper bound, so this returns 0 or 1 with
                    // equal chance.
                    if (Random.Range(0, 2) == 1)
                        SetTrigger("emo2");
                    else
                        SetTrigger("emo1");
                }
                else
                {
                    currentIdleState = 3;
                    SetState(currentIdleState);
                    dieCD = 5;
                }
                    
                break;
        }
    }
    #endregion

    #region Private methods

    private void Reset()
    {
        currentIdleState = 1;
        triggerState = 0;
        SetState(currentIdleState);
    }

    private void SetState(int id)
    {
        _animator.SetInteger("state", id);
    }

    private void SetTrigger(string name)
    {
        _animator.SetTrigger(name);
    }
    #endregion

    /// <summary>
    /// Counts taps made in state 2 since the last Reset.
    /// </summary>
    private int triggerState;
}
