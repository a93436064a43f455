/*
 * Plays a repeating pulse on go by snapping its local scale through a fixed ten-step sequence.
 * Start records the initial scale; Update counts m_timer down and, when it runs out, advances
 * state, picks the next scale and hold time, and applies that scale from the next frame on.
 */
using UnityEngine;

public class SelectRamkaAnimation : MonoBehaviour
{

    public GameObject go;
    private Vector3 scale;
    private Vector3 newscale;

    private int state = 0;
    private float m_timer = 0.1f;
    private float currentScale = 1.0f;


    void Start()
    {
        scale = new Vector3(go.transform.localScale.x, go.transform.localScale.y, go.transform.localScale.z);
        newscale = scale;
        // The first pulse starts one second after Start; the field initialiser of 0.1 is
        // overwritten here.
        m_timer = 1;
    }

    void Update()
    {
        // Lerp with t = 1 returns newscale itself, so each step is a jump, not an ease.
        go.transform.localScale = Vector3.Lerp(go.transform.localScale, newscale, 1);
        m_timer -= 1 * Time.deltaTime;
        // At most one step advances per frame and any overshoot is dropped when the timer is
        // reset, so long frames stretch the cycle; one full cycle is 1 s of rest plus 0.46 s of
        // steps.
        if (m_timer <= 0)
        {
            if (state == 0)
            {
                currentScale = 1.02f;
                state = 1;
                m_timer = 0.02f;
            }
            else if (state == 1)
            {
                currentScale = 1.04f;
                state = 2;
                m_timer = 0.04f;
            }
            else if (state == 2)
            {
                currentScale = 1.06f;
                state = 3;
                m_timer = 0.04f;
            }
            else if (state == 3)
            {
                currentScale = 1.08f;
                state = 4;
                m_timer = 0.04f;
            }
            else if (state == 4)
            {
                currentScale = 1.05f;
                state = 5;
                m_timer = 0.1f;
            }
            else if (state == 5)
            {
                currentScale = 1.08f;
                state = 6;
                m_timer = 0.06f;
            }
            else if (state == 6)
            {
                currentScale = 1.06f;
                state = 7;
                m_timer = 0.04f;
            }
            else if (state == 7)
            {
                currentScale = 1.04f;
                state = 8;
                m_timer = 0.04f;
            }
            else if (state == 8)
            {
                currentScale = 1.02f;
                state = 9;
                m_timer = 0.08f;
            }
            else if (state == 9)
            {
                currentScale = 1f;
                state = 0;
                m_timer = 1;
            }
            // Built from currentScale alone, so after the first step the scale no longer depends
            // on the value read in Start, and z is set to 0.
            newscale = new Vector3(currentScale, currentScale, 0);
        }
    }
}
