// Stand-in for NumSharp's static np class: array construction as the project calls it.
using System;

namespace NumSharp
{
    public static class np
    {
        public static NDArray array(float[] values) => new NDArray(Array.ConvertAll(values, v => (double)v));

        public static NDArray array(double[] values) => new NDArray((double[])values.Clone());
    }
}
