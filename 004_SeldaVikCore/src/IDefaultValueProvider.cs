/*
 * Returns a default object for a given Type.
 */
namespace SeldaVik.Core
{
    using System;

    public interface IDefaultValueProvider
    {
        object Default(Type type);
    }
}
