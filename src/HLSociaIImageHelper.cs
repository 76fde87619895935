/*
 * Builds a 128 by 128 texture from raw pixel bytes held in native memory, whose address arrives as
 * a decimal string; a zero address returns the caller's default image instead.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

public class HLSociaIImageHelper
{
    private const int ImageWidth = 128;
	private const int ImageHeight = 128;
    
	public static Texture2D getImage( string addressToken, Texture2D defaultImage )
    {
		// A string that isn't a number makes Convert.ToInt64 throw.
		long nativeRef = System.Convert.ToInt64(addressToken);
        
        if(nativeRef != 0)
        {
            int imageSize = ImageWidth * ImageHeight;

            IntPtr pointer = new IntPtr(nativeRef);
            
            // Four bytes per pixel, read in r, g, b, a order, so 65,536 bytes are copied for the
            // 16,384 pixels.
            byte[] buffer = new byte[imageSize * 4];
            Marshal.Copy(pointer, buffer, 0, imageSize * 4);
            
            Color32[] colorArray = new Color32[imageSize];
            for(int i = 0; i < imageSize; ++i)
            {
                colorArray[i].r = buffer[i * 4];
                colorArray[i].g = buffer[i * 4 + 1];
                colorArray[i].b = buffer[i * 4 + 2];
                colorArray[i].a = buffer[i * 4 + 3];
            }
            
            Texture2D avatarImage = new Texture2D(ImageWidth, ImageHeight);
            avatarImage.SetPixels32(colorArray);
            avatarImage.Apply();

            return avatarImage;
        }
        
        return defaultImage;
    }
}
