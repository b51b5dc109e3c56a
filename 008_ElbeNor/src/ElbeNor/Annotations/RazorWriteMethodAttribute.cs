/*
 * Declares two empty marker attributes, one allowed only on methods and one only on parameters;
 * neither carries any data.
 */
using System;

namespace ElbeNor.Annotations {
	[AttributeUsage( AttributeTargets.Method )]
	public sealed class RazorWriteMethodAttribute : Attribute {
		public RazorWriteMethodAttribute() {
		}
	}

	[AttributeUsage( AttributeTargets.Parameter )]
	public sealed class RazorWriteMethodParameterAttribute : Attribute {
		public RazorWriteMethodParameterAttribute() {
		}
	}
}
