/*
 * Adds four public fields to automaton node metadata: the method to wrap, a head flag, a state
 * type and an instance-call flag.
 */
using System;
using System.Reflection;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph.Model;
using SeldaVik.Graph.Interface;
using SeldaVik.Core;
using SeldaVik.Runtime;

namespace SeldaVik.Runtime.Graph
{
    public class AutomatonFunctorMedatata : AutomatonNodeMetadata
    {
        public MethodInfo MethodInfo;
        public bool Head;
        public Type StateType;
        public bool instanceCall;
    }
}
