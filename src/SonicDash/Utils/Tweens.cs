using UnityEngine;

namespace SonicDash.Utils
{
public class Tweens : MonoBehaviour
{

    /// <summary>
    /// Given a ratio, output another ratio based upon the tween method.
    /// The output is no longer linear to the input.
    /// Steeper curves are achieved by raising the sampler to the power of two.
    /// </summary>
    /// <returns>The sample ratio.</returns>
    /// <param name="method">Method.</param>
    /// <param name="ratio">Ratio.</param>
    public static float Sample(Method method, float ratio)
    {
        return Sample(method, ratio, false);
    }

    public static float Sample(Method method, float ratio, bool steeperCurves)
    {
        // Input is clamped to 0..1, so every method maps 0 to 0 and 1 to 1, and Linear returns the
        // clamped ratio.
        float output = Mathf.Clamp01(ratio);

        if (method == Method.EaseIn)
        {
            // Quarter sine: 0.5 gives 1 - sin(pi/4), about 0.293.
            output = 1f - Mathf.Sin((Mathf.PI / 2f) * (1f - output));

            if (steeperCurves)
            {
                output *= output;
            }
        }
        else if (method == Method.EaseOut)
        {
            output = Mathf.Sin((Mathf.PI / 2f) * output);

            if (steeperCurves)
            {
                output = 1f - output;
                // Mirrors the EaseIn squaring so the curve stays fixed at both ends.
                output = 1f - (output * output);
            }
        }
        else if (method == Method.EaseInOut)
        {
            // Subtracting sin(2pi x)/(2pi) keeps the ends and the midpoint, e.g. 0.5 stays 0.5.
            output -= Mathf.Sin(output * 2f * Mathf.PI) / (2f * Mathf.PI);

            if (steeperCurves)
            {
                // Remaps to -1..1 so each half is steepened symmetrically about the midpoint, then
                // maps back to 0..1.
                output = (output * 2f) - 1f;
                float sign = Mathf.Sign(output);
                output = 1f - Mathf.Abs(output);
                output = 1f - (output * output);
                output = (sign * output * 0.5f) + 0.5f;
            }
        }
        else if (method == Method.BounceIn)
        {
            output = BounceLogic(output);
        }
        else if (method == Method.BounceOut)
        {
            output = 1f - BounceLogic(1f - output);
        }

        return output;
    }

    /// <summary>
    /// Given a value between 0 and 1, produce an output that simulates the ball bouncing
    /// off the floor and ending up at zero
    /// </summary>
    /// <returns>The logic.</returns>
    /// <param name="val">Value.</param>
    private static float BounceLogic(float val)
    {

        // Each segment is a parabola scaled by 7.5625, which is 2.75 squared, so segments meet
        // near 1 at their edges; e.g. 0.363636 gives about 1.0.
        if (val < 0.363636f)
        { //  0.363636 = (1/ 2.75_
            val = 7.5625f * val * val;
        }

        else if (val < 0.727272f)
        {    //  0.727272 = (2 / 2.75)
            const float b = 7.5625f;
            float c = val - 0.545454f;
            val = c;
            val = (b * c * val + 0.75f);
        }
        else if (val < 0.90909f)
        {   // 0.90909 = (2.5 / 2.75) 
            const float b = 7.5625f;
            float c = val - 0.818181f;
            val = c;
            val = (b * c * val + 0.9375f);
        }
        else
        {
            const float b = 7.5625f;
            float c = val - 0.9545454f;
            val = c;
            val = (b * c * val + 0.984375f);
        }

        return val;
    }

    public enum Method
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
        BounceIn,
        BounceOut
    }
}
}
