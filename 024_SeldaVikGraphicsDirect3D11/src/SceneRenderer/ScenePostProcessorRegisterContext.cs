/*
 * Collects one frame's post-processing steps as a flat list of commands. BeginCollect clears the
 * list and calls each non-null delegate with this object. The delegates add units through Register
 * and inline actions through AttachCommand, and the list keeps the order of their calls. Each
 * entry is a ScenePostProcessorCommand whose CommandType says whether Unit or ContextAction is the
 * field in use.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public struct ScenePostProcessorCommand
    {
        public ScenePostProcessorCommandType CommandType;
        public IScenePostProcessorUnit Unit;
        public Action<IScenePostProcessorContext> ContextAction;

        public static ScenePostProcessorCommand AsUnit( IScenePostProcessorUnit unit )
        {
            return new ScenePostProcessorCommand()
            {
                CommandType = ScenePostProcessorCommandType.Unit,
                Unit = unit
            };
        }

        public static ScenePostProcessorCommand AsContextCommand( Action<IScenePostProcessorContext> contextAction )
        {
            return new ScenePostProcessorCommand()
            {
                CommandType = ScenePostProcessorCommandType.ContextCommand,
                ContextAction = contextAction
            };
        }

        /// <summary>
        /// A ContextCommand with an empty action, so code that runs commands can execute it like
        /// any other without a null check.
        /// </summary>
        public static ScenePostProcessorCommand Null()
        {
            return new ScenePostProcessorCommand()
            {
                CommandType = ScenePostProcessorCommandType.ContextCommand,
                ContextAction = nullContextAction
            };
        }

        private readonly static Action<IScenePostProcessorContext> nullContextAction = ( c ) => { };
    }

    public class ScenePostProcessorRegisterContext : IScenePostProcessorRegisterContext
    {
        /// <summary>
        /// Exposes the live list, not a copy, so its contents change on the next BeginCollect.
        /// </summary>
        public IReadOnlyList<ScenePostProcessorCommand> Commands { get { return this.allCommands; } }

        public void BeginCollect( System.Collections.Generic.IReadOnlyList<ScenePostProcessorDelegate> postProcessors )
        {
            this.allCommands.Clear();

            for( int i = 0; i < postProcessors.Count; i++ )
            {
                if( postProcessors[ i ] != null )
                    postProcessors[ i ]( this );
            }
        }

        public void Register( IScenePostProcessorUnit effectUnit )
        {
            this.allCommands.Add( ScenePostProcessorCommand.AsUnit( effectUnit ) );
        }

        public void AttachCommand( Action<IScenePostProcessorContext> processorContextAction )
        {
            this.allCommands.Add( ScenePostProcessorCommand.AsContextCommand( processorContextAction ) );
        }

        private List<ScenePostProcessorCommand> allCommands = new List<ScenePostProcessorCommand>();
    }
}
