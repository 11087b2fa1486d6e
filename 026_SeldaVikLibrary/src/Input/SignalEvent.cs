/*
 * Turns events from an ISignalEventSource into a one-shot flag. The Raised handler sets the flag,
 * and Self returns it and clears it, so a reader sees true once after any number of events.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;


namespace SeldaVik.Library.Input{
	[ServiceImporter]
	public class SignalEvent{
        ISignalEventSource source;
		/// <summary>
		/// Set by Raised and cleared by each Self call; several raises between two reads still give
		/// a single true.
		/// </summary>
		bool clicked;

		[EventSink]
		public ISignalEventSource Source{
			set{
				if (value != null){
					source = value;
                    source.Raised += Raised;
				}
				else{
                    // Assigning null detaches the handler from the current source before dropping
                    // the reference.
                    source.Raised -= Raised;
                    source = null;
				}
			}
		}

        void Raised(object sender, System.EventArgs e){
			clicked = true;
		}

        [Metadata("flt.library.input.onsignal", "OnSignal", "Event",
            SubCategory = "State",
            Author = @"Seldavik",
            Help = "")]
        [Operator(false)]
        public bool Self(){
			var tmp = clicked;
			clicked = false;
			return tmp;
		}
	}
}
