using System;

namespace ElbeNor.Annotations {
	/// <summary>
	/// Indicates that the marked item should not be reordered.
	/// </summary>
	[AttributeUsage( AttributeTargets.All )]
	public sealed class NoReorder : Attribute {
	}
}
