// Stand-in for the host game: the asset cache. No assets ship here, so every texture is missing (null).
using Godot;

namespace MegaCrit.Sts2.Core.Assets;

public class AssetCache
{
    public Texture2D? GetTexture2D(string path) => null;
}

public static class PreloadManager
{
    public static AssetCache Cache { get; } = new();
}
