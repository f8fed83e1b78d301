/*
 * Describes an object tile by its image, size and type; when no type is given, the type is the
 * image's file name without its extension.
 */
using System;
using Franca;

namespace RalsaFen.Maps
{
	public class ObjectTile
	{
		public readonly string Image;
		public readonly int Width;
		public readonly int Height;
		public readonly string Type;

		public JVal DefaultData;
		public bool IsAligned;

		public ObjectTile(string image, int width, int height, string type = null)
		{
			Image = image;
			Width = width;
			Height = height;
			Type = type ?? Platform.GetFileNameWithoutExtension(Platform.NormalizePath(image));
		}
	}
}
