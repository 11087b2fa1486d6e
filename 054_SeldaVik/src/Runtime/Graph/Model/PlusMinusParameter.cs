/*
 * Steps an int node parameter up or down by one. When the same object also implements ILimit<int>,
 * each step stays within its bounds. With a null parameter both steps do nothing.
 */
using SeldaVik.API;
using SeldaVik.Core;

namespace SeldaVik.Runtime.Graph.Model
{
    public class PlusMinusParameter
    {
        public PlusMinusParameter(INodeParameter<int> parameter)
        {
            plusMinusParam = parameter;
            // The first test fails only for null. The limit applies only if the parameter itself
            // implements ILimit<int>.
            if (parameter is INodeParameter<int> && parameter is ILimit<int>)
            {
                pmLimit = parameter as ILimit<int>;
            }
        }

        private INodeParameter<int> plusMinusParam;
        private ILimit<int> pmLimit;

        public void Increment()
        {
            if (plusMinusParam != null)
            {
                if (pmLimit != null)
                {
                    // For example, with maximum 10, a value of 9 becomes 10 and a value of 10
                    // stays.
                    if (plusMinusParam.Value + 1 <= pmLimit.MaximumValue)
                    {
                        plusMinusParam.Value++;
                    }
                }
                else
                {
                    plusMinusParam.Value++;
                }
            }
        }
        public void Decrement()
        {
            if (plusMinusParam != null)
            {
                if (pmLimit != null)
                {
                    // For example, with minimum 0, a value of 1 becomes 0 and a value of 0 stays.
                    if (plusMinusParam.Value - 1 >= pmLimit.MinimumValue)
                    {
                        plusMinusParam.Value--;
                    }
                }
                else
                {
                    plusMinusParam.Value--;
                }
            }
        }

        /// <summary>
        /// Returns a new no-op instance on every read.
        /// </summary>
        public static PlusMinusParameter Null { get { return new PlusMinusParameter(null); } }
    }
}
