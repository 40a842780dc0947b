/*
 * Declares plain data types for text layout: enums for overflow handling, texture mapping and
 * render state, and a struct holding one tag attribute's hashes and positions.
 */
using UnityEngine;

namespace TMPro
{
	public enum TextOverflowModes
	{
		Overflow = 0,
		Ellipsis = 1,
		Masking = 2,
		Truncate = 3,
		ScrollRect = 4,
		Page = 5
	}

	public enum TextureMappingOptions
	{
		Character,
		Line,
		Paragraph,
		MatchAspect
	}
	public struct XML_TagAttribute
	{
		public int nameHashCode;

		public TagType valueType;

		public int valueStartIndex;

		public int valueDecimalIndex;

		public int valueLength;

		public int valueHashCode;
	}

	public enum TextRenderFlags
	{
		DontRender = 0,
		Render = 255
	}
}
