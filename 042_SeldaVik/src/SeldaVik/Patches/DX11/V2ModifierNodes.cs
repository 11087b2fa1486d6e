/*
 * Concrete stream-out modifiers registered under Modifiers/V2. Each subclass chooses the host
 * shader template name, whether direction and operator sub shaders may connect, and which node
 * parameters it creates in Initialized and writes into the shader in PrepareShader. Every one
 * accepts an operator; only FaceSplitter also accepts a direction sub shader. Compilation, buffer
 * management and drawing are left to StreamOutAutoV2ModifierNode.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;
using SeldaVik.Core;
using SeldaVik.Patches.DX11;

namespace SeldaVik.Patches.DX11
{
    // Decimate
    [SceneGraphNode(Name = "Decimate", Category = "Modifiers", SubCategory="V2", SystemName = "flt.dx11.sg.mod2.decimate")]
    public class DecimateV2ModifierNode : StreamOutAutoV2ModifierNode
    {
        /// <summary>
        /// Threshold value sent to the shader on every Modify.
        /// </summary>
        private INodeParameter<float> dthr;

        protected override void Initialized()
        {
            // Created during AssignContainer through the Initialized hook, after the base class
            // has set Container; default 0.
            dthr = this.Container.CreateParameter<float>("Threshold", 0.0f);
        }


        /// <summary>
        /// Resolves to the host path "modifiers.auto.Decimate".
        /// </summary>
        protected override string ShaderHostName
        {
            get { return "Decimate"; }
        }

        /// <summary>
        /// Direction sub shaders are refused at connection request, so the direction placeholder is
        /// never replaced for this template.
        /// </summary>
        protected override bool AllowDirection
        {
            get { return false; }
        }

        protected override bool AllowOperator
        {
            get { return true; }
        }
        protected override void PrepareShader()
        {
            // Written by semantic, so the Decimate template must declare a variable with semantic
            // DTHRESHOLD.
            ShaderInstance.SetBySemantic("DTHRESHOLD", dthr.Value);
        }
    }

    // Extrude
    [SceneGraphNode(Name = "Extrude", Category = "Modifiers", SubCategory = "V2", SystemName = "flt.dx11.sg.mod2.extrude")]
    public class ExtrudeModifierNode : StreamOutAutoV2ModifierNode
    {
        /// <summary>
        /// Two modes, Triangle1 and Triangle2, declared on this node.
        /// </summary>
        public enum eMode 
        { 
            Triangle1,
            Triangle2
        }

        protected override void Initialized()
        {
        }

        /// <summary>
        /// Uses the "SimpleExtrude" template, so the host path is "modifiers.auto.SimpleExtrude".
        /// </summary>
        protected override string ShaderHostName
        {
            get { return "SimpleExtrude"; }
        }

        protected override bool AllowDirection
        {
            get { return false; }
        }

        protected override bool AllowOperator
        {
            get { return true; }
        }
        /// <summary>
        /// Sets no extra variables; only the connected sub shaders supply values.
        /// </summary>
        protected override void PrepareShader()
        {
            
        }
    }

    // Face split
    [SceneGraphNode(Name = "FaceSplitter", Category = "Modifiers", SubCategory = "V2", SystemName = "flt.dx11.sg.mod2.facesplit")]
    public class FaceSplitV2ModifierNode : StreamOutAutoV2ModifierNode
    {
        protected override void Initialized()
        {
        }

        protected override string ShaderHostName
        {
            get { return "FaceSplitter"; }
        }

        /// <summary>
        /// The only node in this set that accepts a direction sub shader, so USE_DIRECTION can be
        /// defined for its template.
        /// </summary>
        protected override bool AllowDirection
        {
            get { return true; }
        }

        protected override bool AllowOperator
        {
            get { return true; }
        }
        protected override void PrepareShader()
        {

        }
    }

    // Field

    [SceneGraphNode(Name = "Field", Category = "Modifiers", SubCategory = "V2", SystemName = "flt.dx11.sg.mod2.field")]
    public class FieldV2ModifierNode : StreamOutAutoV2ModifierNode
    {
        /// <summary>
        /// Member names of this enum become the choices of the Mode parameter created below.
        /// </summary>
        public enum eMode
        {
            Triangle1,
            Triangle2
        }

        private IEnumParameter mode;
        private INodeParameter<float> level; 

        protected override void Initialized()
        {
            // The enum parameter is named Mode and filled from eMode through StaticEnum.
            mode = this.Container.CreateEnumParameter("Mode");
            mode.SetEnum(new StaticEnum<eMode>());

            // Multiplier sent as EXTRUDELEVELMUL; default 1.
            level = this.Container.CreateParameter<float>("Level", 1.0f);
        }

        protected override string ShaderHostName
        {
            get { return "FieldExtrude"; }
        }

        protected override bool AllowDirection
        {
            get { return false; }
        }

        protected override bool AllowOperator
        {
            get { return true; }
        }
        protected override void PrepareShader()
        {
            // Chooses the effect technique from the selected mode on every Modify, then sets the
            // extrude level multiplier.
            this.ShaderInstance.SelectTechnique(mode.Value);
            this.ShaderInstance.SetBySemantic("EXTRUDELEVELMUL", level.Value);
        }
    }


    [SceneGraphNode(Name = "Pyramid", Category = "Modifiers", SubCategory = "V2", SystemName = "flt.dx11.sg.mod2.pyramid")]
    public class PyramidV2ModifierNode : StreamOutAutoV2ModifierNode
    {
        /// <summary>
        /// Modes for the Pyramid node, exposed through its Mode parameter.
        /// </summary>
        public enum eMode
        {
            Triangle1,
            Triangle2
        }

        private IEnumParameter mode;

        /// <summary>
        /// Creates only the Mode parameter; Pyramid has no numeric settings.
        /// </summary>
        protected override void Initialized()
        {
            mode = this.Container.CreateEnumParameter("Mode");
            mode.SetEnum(new StaticEnum<eMode>());
        }

        protected override string ShaderHostName
        {
            get { return "Pyramid"; }
        }

        protected override bool AllowDirection
        {
            get { return false; }
        }

        protected override bool AllowOperator
        {
            get { return true; }
        }
        protected override void PrepareShader()
        {
            // The template is expected to contain a technique for each selectable mode.
            this.ShaderInstance.SelectTechnique(mode.Value);
        }
    }

    [SceneGraphNode(Name = "TriScaler", Category = "Modifiers", SubCategory = "V2", SystemName = "flt.dx11.sg.mod2.triscale")]
    public class TriScalerV2ModifierNode : StreamOutAutoV2ModifierNode
    {
        protected override void Initialized()
        {
            
        }

        /// <summary>
        /// The node is registered as TriScaler but loads the "TriangleScaler" template, giving
        /// "modifiers.auto.TriangleScaler".
        /// </summary>
        protected override string ShaderHostName
        {
            get { return "TriangleScaler"; }
        }

        protected override bool AllowDirection
        {
            get { return false; }
        }

        protected override bool AllowOperator
        {
            get { return true; }
        }
        /// <summary>
        /// Sets no extra variables; behaviour comes only from the template and connected sub
        /// shaders.
        /// </summary>
        protected override void PrepareShader()
        {

        }
    }
}
