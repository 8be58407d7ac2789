// Stand-in for the Godot engine: resources (textures, images, materials, scenes); none hold data here.
namespace Godot;

public class Resource : GodotObject
{
}

public class Texture2D : Resource
{
}

public class ImageTexture : Texture2D
{
    public static ImageTexture CreateFromImage(Image image) => new();
}

// Nothing is drawn, so an image keeps no pixels.
public class Image : Resource
{
    public enum Format
    {
        Rgba8 = 5,
    }

    public static Image CreateEmpty(int width, int height, bool useMipmaps, Format format) => new();

    public void Fill(Color color) { }
}

public class Material : Resource
{
}

public class ShaderMaterial : Material
{
}

// There are no scene files here, so a scene instantiates to nothing.
public class PackedScene : Resource
{
    public Node? Instantiate() => null;

    public T? Instantiate<T>() where T : class => null;
}
