/*
 * Keeps one modulate color per control state and eases Current toward the color of the state
 * passed to Blend, once per frame. Initialize must run first: an uninitialized struct has a null
 * States array, and Blend then leaves Current unchanged.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxtaLia
{
    public struct BlendColor
    {
        public ColorValue[] States; // Modulate colors for all possible control states
        public ColorValue Current; // Current color

        public void Initialize(ColorValue defaultColor, ColorValue disabledColor, ColorValue hiddenColor)
        {
            States = new ColorValue[(int)ControlState.LastState];
            for (int i = 0; i < States.Length; i++)
            {
                States[i] = defaultColor;
            }

            States[(int)ControlState.Disabled] = disabledColor;
            States[(int)ControlState.Hidden] = hiddenColor;
            // Starting at the hidden color makes a control fade in over its first blends.
            Current = hiddenColor;
        }
        public void Initialize(ColorValue defaultColor)
        {
            Initialize(defaultColor, new ColorValue(0.5f, 0.5f, 0.5f, 0.75f), new ColorValue());
        }

        public void Blend(ControlState oState, double dElapsedTime, float rate)
        {
            if (States == null || States.Length == 0) //null or empty colors
            {
                return;
            }

            ColorValue destColor = States[(int)oState];
            // The step is 1 - rate^(30*dt): rate 0.7 at dt 1/30 s moves 30% of the way, and rate 0
            // with dt above zero jumps straight to the target.
            Current = ColorOperator.Lerp(Current, destColor, 1.0f - (float)Math.Pow((double)rate, 30 * dElapsedTime)); 
        }

        public void Blend(ControlState oState, double dElapsedTime)
        {
            Blend(oState, dElapsedTime, 0.7f);
        }
    }
}
