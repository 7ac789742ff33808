/*
 * Creates a 256×256 texture at Start and writes solid red into the first ten rows of its raw pixel
 * data through a pointer. It then uploads the texture and sets it as the renderer material's main
 * texture.
 */
using UnityEngine;
using System;
using Unity.Collections.LowLevel.Unsafe;

public class TextureTest : MonoBehaviour
{
    public Material mat;

    Texture2D tex;
    IntPtr t;

    unsafe void Start()
    {
        mat = GetComponent<Renderer>().material;

        tex = new Texture2D(256,256);
        t = (IntPtr)tex.GetRawTextureData<byte>().GetUnsafePtr();

        unsafe
        {
            byte* ptr = (byte*)(void*)t;
            for (int y = 0; y < 10;++y)
            {
                byte* lineptr = ptr;
                for (int x = 0; x < tex.width;++x)
                {
                    // Writes four bytes per pixel in R, G, B, A order, matching the RGBA32 format
                    // that this Texture2D constructor creates.
                    lineptr[0] = 255;
                    lineptr[1] = 0;
                    lineptr[2] = 0;
                    lineptr[3] = 255;
                    lineptr += 4;
                }
                // Moves to the next row: width × 4 bytes, which is 1024 for a width of 256.
                ptr += tex.width * 4;
            }

        }

        // Raw-data writes reach the GPU only after Apply uploads them.
        tex.Apply();
        mat.SetTexture("_MainTex", tex);
    }


}
