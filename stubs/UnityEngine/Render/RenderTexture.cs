// Stand-in for Unity's UnityEngine.RenderTexture and RenderTextureFormat (see README): a render target of a given size; holds no pixels.
namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		Default = 7,
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}
	}
}
