/*
 * Holds the compute variants for the collision data selector and turns the test settings into
 * array indices. The no-count array is indexed by has-collided test and selection flag. The count
 * array is indexed by those two plus the comparison operator.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Mathematics.Interop;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	[ShaderCollection("Particles : collision detector", SchaderCollectionStorage.Default)]
	public class CollisionDataSelectorShaders : IDisposable {
		
		public enum HasCollidedTest {
			Ignore,
			Yes,
			No
		}
		public enum CollisionCountCompare {
			Equals,
			NotEqual,
			GreaterThan,
			LowerThan
		}
		/// <summary>
		/// Must equal the number of CollisionCountCompare members and of OPERATOR strings below,
		/// which are listed in the same order as the enum.
		/// </summary>
		private const int CollisionCoutCompareLength = 4;
		
		[ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderEnumMacroRange("HAS_COLLIDED_TEST", typeof(HasCollidedTest))]
		[ShaderDescriptor("/fx/particles/selectors//CollisionDataSelectors.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource[] cs_noCountTest;
		[ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderEnumMacroRange("HAS_COLLIDED_TEST", typeof(HasCollidedTest))]
		[ShaderStringRange("OPERATOR", "==", "!=", ">", "<")]
		[ShaderMacro("COLLISION_COUNT_TEST", "1")]
		[ShaderDescriptor("/fx/particles/selectors//CollisionDataSelectors.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource[] cs_CountTest;
		
		public ComputeShaderResource GetShaderWithoutCount(bool useSelection, HasCollidedTest collidedTest) {
			int outSlot = 0;
			// Selection varies fastest: Yes with a selection gives 1 * 2 + 1 = 3, and the three
			// test values cover slots 0 to 5.
			outSlot = ((int)collidedTest) * 2;
			if(useSelection) {
				outSlot += 1;
			}
			return cs_noCountTest[outSlot];
		}
		public ComputeShaderResource GetShaderWithCount(bool useSelection, HasCollidedTest collidedTest, CollisionCountCompare countCompare) {
			int outSlot = 0;
			// The layout is test, then operator, then selection. For example, No, LowerThan and a
			// selection give 2 * 4 * 2 + 3 * 2 + 1 = 23, the last of 24 slots.
			outSlot += ((int)collidedTest) * CollisionCoutCompareLength * 2;
			outSlot += ((int)countCompare) * 2;
			if(useSelection) {
				outSlot += 1;
			}
			return cs_CountTest[outSlot];
		}
		#region IDisposable
		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDisposeAll(cs_noCountTest);
			SeldaVik.Core.Utilities.SafeDisposeAll(cs_CountTest);
		}
		#endregion
	}
}
