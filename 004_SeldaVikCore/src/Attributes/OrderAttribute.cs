/*
 * Attribute holding a single integer order for any target; any int, negatives included, is
 * accepted.
 */
namespace SeldaVik.Core.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class OrderAttribute : Attribute
    {
        public readonly int Order;

        public OrderAttribute(int order)
        {
            this.Order = order;
        }
    }
}
