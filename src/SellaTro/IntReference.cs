/*
 * Yields an int from either an inline constant or a shared IntVariable asset, chosen by
 * UseConstant.
 */
using System;

namespace SellaTro
{
    [Serializable]
    public class IntReference
    {
        public bool UseConstant = true;
        public int ConstantValue;
        public IntVariable Variable;

        public int Value =>
                UseConstant ? ConstantValue : Variable.Value;
    }
}
