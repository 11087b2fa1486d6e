/*
 * Converts an incoming OSC packet into a CommandBundle. For each message it looks up the message
 * address in the dictionary taken once at construction and calls the matching factory on the
 * message's arguments. A bundle gives one command per element, in order. A single message gives a
 * bundle of one.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Commands.Common;
using SeldaVik.Runtime;

namespace SeldaVik.Core.Commands.Serialization
{
    public class OSCCommandProcessor
    {
        private IReadOnlyDictionary<string, Func<OffsetObjectArray,IRuntimeCommand>> commandFactories;

        public OSCCommandProcessor(IOSCCommandDictionaryFactory commandFactories)
        {
            if(commandFactories == null) throw new ArgumentNullException(nameof(commandFactories));
            this.commandFactories = commandFactories.GetCommands();
        }

        public CommandBundle GetBundle(OSCPacket oscPacket)
        {
            if(oscPacket == null) throw new ArgumentNullException(nameof(oscPacket));
            if (oscPacket.IsBundle())
            {
                var bundle = (OSCBundle) oscPacket;
                // Every element is cast to OSCMessage, and the commands keep the bundle's element
                // order.
                IRuntimeCommand[] commands = new IRuntimeCommand[bundle.Values.Count];
                for (int i = 0; i < bundle.Values.Count; i++)
                {
                    commands[i] = GetCommand((OSCMessage)bundle.Values[i]);
                }
                return new CommandBundle(commands);
            }
               var message = (OSCMessage) oscPacket;
               return new CommandBundle(new IRuntimeCommand[] {GetCommand(message)});
            
            


        }

        private IRuntimeCommand GetCommand(OSCMessage message)
        {
            // The view starts at offset 0, so descriptor indices count from the message's first
            // argument.
            var offsetData = new OffsetObjectArray(message.Values, 0);
            
            // An unregistered address makes the indexer throw KeyNotFoundException, which aborts
            // the whole bundle.
            return commandFactories[message.Address].Invoke(offsetData);


        }
    }

}
