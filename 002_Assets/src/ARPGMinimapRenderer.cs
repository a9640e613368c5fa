using UnityEngine;

// the minimap of the stage shown now: one pixel a grid cell, walkable cells light, the rest dark
public class ARPGMinimapRenderer
{
  private static TestStageInfo m_StageRendered;
  private static Texture2D m_Texture;

  /// <summary>
  /// Null when no stage is in the scene. The texture is rebuilt only when the stage object changes
  /// or the texture is gone. The old one is destroyed first because textures are not garbage
  /// collected.
  /// </summary>
  public static Texture MinimapTexture
  {
    get {
      TestStageInfo stage = Object.FindObjectOfType<TestStageInfo>();
      if(stage == null) {
        return null;
      }
      if(stage != m_StageRendered || m_Texture == null) {
        if(m_Texture != null) {
          Object.Destroy(m_Texture);
        }
        m_StageRendered = stage;
        m_Texture = Render(stage);
      }
      return m_Texture;
    }
  }

  private static Texture2D Render(TestStageInfo stage)
  {
    Texture2D tex = new Texture2D(stage.GridSizeX, stage.GridSizeZ, TextureFormat.RGB24, false);
    Color[] pixels = new Color[stage.GridSizeX * stage.GridSizeZ];
    for(int z = 0; z < stage.GridSizeZ; z++) {
      for(int x = 0; x < stage.GridSizeX; x++) {
        // SetPixels fills rows from the bottom, so grid row z = 0 is the bottom row of the
        // texture.
        pixels[z * stage.GridSizeX + x] = stage.GetGrid(x, z).m_Movable ? Color.white : Color.black;
      }
    }
    tex.SetPixels(pixels);
    tex.Apply();
    return tex;
  }
}
