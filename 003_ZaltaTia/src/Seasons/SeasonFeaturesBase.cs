/*
 * Declares two empty marker attributes, TextureDefinition and SpriteDefinition, used to tag
 * serialized fields.
 */
using UnityEngine;
namespace ZaltaTia.Seasons
{
	public class TextureDefinitionAttribute :BasePropertyAttribute
	{
	}

	public class SpriteDefinitionAttribute :BasePropertyAttribute
	{
	}
}
