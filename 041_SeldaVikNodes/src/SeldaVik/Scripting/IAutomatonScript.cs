/*
 * Script contract with the two node calls: AssignContainer creates the pins, and Evaluate computes
 * the output.
 */
#pragma warning disable 1591

using SeldaVik.Core;
using SeldaVik.Core.Model;
using SeldaVik.Core.Model.Timeliner;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Scripting
{   
    public interface IAutomatonScript
    {
        void AssignContainer(IAutomatonNodeContainer container);
        void Evaluate();
    }
}
