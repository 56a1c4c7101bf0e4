/*
 * Compares an original size's aspect ratio with a target's and, when they differ, replaces the
 * size with the original's ratio reduced to small integers. The result then holds ratio terms, not
 * pixels: 1280x640 against 800x600 gives 2.0 against 1.33, a mismatch, so it returns 2x1.
 */
using System;
using System.Diagnostics;
using Size=System.Drawing.Size;

namespace PlayList.UI.VLCImpl
{
    class VLCAspect
    {
        public static Size Calculate(Size Original, Size Target)
        {
            Size retVal = new Size(Original.Width, Original.Height);

            if (!AspectRatioHelper.AlreadyMatchAspect(new Ratio(Original.Width, Original.Height), new Ratio(Target.Width, Target.Height)))
            {
                var modifyParam = AspectRatioHelper.ModifyParam(new Ratio(Original.Width, Original.Height));
                retVal.Width = modifyParam.X;
                retVal.Height = modifyParam.Y;
            }

            return retVal;
        }
    }

    class AspectRatioHelper
    {
        /// <summary>
        /// The float ratios are compared with a 0.00001 tolerance, so rounding in the divisions is
        /// not taken as a mismatch.
        /// </summary>
        public static bool AlreadyMatchAspect(Ratio OriginalAspectRatio, Ratio NewAspectRatio)
        {
            float difference = OriginalAspectRatio.Value - NewAspectRatio.Value;

            // A difference either way counts as a mismatch, so an original narrower than the
            // target does not match it.
            if (Math.Abs(difference) > 0.00001)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scales the ratio to a denominator of 100000, truncates, then reduces by the GCD: 1.6
        /// gives 160000:100000, GCD 20000, so 8:5. 4:3 gives 133333:100000 with GCD 1, because
        /// digits past the fifth decimal are dropped.
        /// </summary>
        public static Point2D ModifyParam(Ratio targetAspectRatio)
        {
            float orig = targetAspectRatio.Value;
            // Checked only in debug builds; a negative ratio would give a negative X.
            Debug.Assert(orig >= 0);
            int YVal = 100000;
            int XVal = (int)(YVal * orig);
            int GCD = GreatestCommonDivisor(XVal, YVal);
            return new Point2D(XVal / GCD, YVal / GCD);
        }
        static int GreatestCommonDivisor(int a, int b) // only if parameters be natural
        {
            // Euclid's algorithm by recursion: (160000,100000) goes to (100000,60000),
            // (60000,40000), (40000,20000), (20000,0) and returns 20000.
            return b == 0 ? a : GreatestCommonDivisor(b, a % b);
        }
    }

    class Ratio
    {
        public readonly float Value;

        public Ratio(int Width, int Height)
        {
            // Float division, so a zero Height gives infinity or NaN instead of throwing.
            Value = (float)Width / Height;
        }
    }

    class Point2D
    {
        public readonly int X;
        public readonly int Y;

        public Point2D(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
