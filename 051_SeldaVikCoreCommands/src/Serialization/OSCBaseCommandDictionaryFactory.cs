/*
 * Builds the lookup from an OSC address to a factory that turns a message's arguments into a
 * runtime command, for graph edits and timeline keyframe edits. Graph entries use the key
 * constants on GraphCommands and mostly point at its static methods. Node creation is bound to the
 * injected instance because it needs the node lister. Timeline entries use literal addresses that
 * match those written by TimelineDTOSerializers.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Commands.Common;
using SeldaVik.Core.Commands.Graph;
using SeldaVik.Core.Commands.Timeline;
using SeldaVik.Runtime;

namespace SeldaVik.Core.Commands.Serialization
{
    public class OSCBaseCommandDictionaryFactory : IOSCCommandDictionaryFactory
    {
        private readonly GraphCommands graphCommands;
        private readonly TimelineCommandFactory timelineCommandFactory;

        public OSCBaseCommandDictionaryFactory(GraphCommands graphCommands, TimelineCommandFactory timelineCommandFactory)
        {
            this.graphCommands = graphCommands;
            this.timelineCommandFactory = timelineCommandFactory;
        }

        public IReadOnlyDictionary<string, Func<OffsetObjectArray, IRuntimeCommand>> GetCommands()
        {
            // A new dictionary is built on each call. Dictionary.Add throws ArgumentException on a
            // duplicate key, so each address can be registered only once.
            var registry = new Dictionary<string, Func<OffsetObjectArray, IRuntimeCommand>>();
            //graph commands
            registry.Add(Graph.GraphCommands.CreateLinkCommandKey, GraphCommands.AddLink);
            // This method group captures the graphCommands instance, so that field must be
            // non-null when GetCommands runs.
            registry.Add(Graph.GraphCommands.CreateNodeCommandKey,graphCommands.AddNode);
            registry.Add(Graph.GraphCommands.DeleteLinkCommandKey, GraphCommands.DeleteLink);
            registry.Add(Graph.GraphCommands.DeleteNodeCommandKey, GraphCommands.DeleteNode);
            registry.Add(Graph.GraphCommands.SetParameterCommandKey, GraphCommands.SetParameter);
            registry.Add(Graph.GraphCommands.SetScriptCommandKey, GraphCommands.SetScript);
            registry.Add(Graph.GraphCommands.MoveNodeCommandKey, GraphCommands.MoveNode);

            //timeline comands
            
            registry.Add("/tmaddtrack", timelineCommandFactory.AddTrack);
            // The timeline keys are literal strings and must stay equal to the addresses the
            // serializers write, or lookups will miss.
            registry.Add("/tmaddkeyframe", timelineCommandFactory.AddKeyframe);
            registry.Add("/tmmovekeyframe",timelineCommandFactory.MoveKeyframe);
            registry.Add("/tmdeletekeyframe",timelineCommandFactory.DeleteKeyframe);
            registry.Add("/tmkeyframevalue", timelineCommandFactory.KeyframeValue);
            registry.Add("/tmkeyframeinter", timelineCommandFactory.KeyframeInterpolation);
            registry.Add("/tmhandlevalue", timelineCommandFactory.KeyframeHandle);
            
            
            

            return registry;
        }
        
    }
}
