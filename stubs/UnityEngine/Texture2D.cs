/*
 * Stand-in for the Unity engine: UnityEngine.Texture2D.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) {  }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) {  }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) {  }
        public void SetPixels32(Color32[] c) {  }
        public void Apply() {  }
        public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0) {  }
        public Color[] GetPixels() => default;
        public void ReadPixels(Rect source, int destX, int destY) {  }
        public Texture2D(int width, int height) {  }
        public void Apply(bool updateMipmaps) {  }
        public void SetPixels(Color[] c) {  }
        public NativeArray<T> GetPixelData<T>(int mipLevel) where T : struct => default;
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) {  }
        public void SetPixel(int x, int y, Color c) {  }
        public static Texture2D whiteTexture { get; set; }
    }
}
