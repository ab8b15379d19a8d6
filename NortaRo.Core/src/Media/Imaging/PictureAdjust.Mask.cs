namespace NortaRo.Core.Media.Imaging;

public sealed partial record PictureAdjust
{
    /// <summary>
    /// How much of each pixel the colour key takes away, 0 (kept) .. 1 (gone), before the picture is changed.
    /// With <see cref="KeySeed"/> (0..1 in the picture) only the key-coloured area joined to the seed goes,
    /// otherwise every key-coloured pixel; <see cref="KeyFeather"/> softens the cut's edge.
    /// </summary>
    private float[] TransparencyMask(ReadOnlySpan<byte> pixels, int width, int height, PixelOrder order)
    {
        var mask = new float[width * height];
        if (TransparentColor is not string t || width <= 0 || height <= 0) return mask;
        var (kr, kg, kb) = ParseHex(t);
        double tol = Tolerance;
        int r = order == PixelOrder.Bgra ? 2 : 0, b = order == PixelOrder.Bgra ? 0 : 2;
        var keyed = new bool[width * height];
        for (int p = 0; p < keyed.Length; p++)
        {
            int i = p * 4;
            keyed[p] = Math.Abs(pixels[i + r] / 255.0 - kr) <= tol
                && Math.Abs(pixels[i + 1] / 255.0 - kg) <= tol
                && Math.Abs(pixels[i + b] / 255.0 - kb) <= tol;
        }

        if (KeySeed is { } seed)
        {
            // Four-way flood fill from the seed through key-coloured pixels.
            int sx = Math.Clamp((int)(seed.X * width), 0, width - 1);
            int sy = Math.Clamp((int)(seed.Y * height), 0, height - 1);
            var stack = new Stack<int>();
            if (keyed[sy * width + sx]) stack.Push(sy * width + sx);
            while (stack.Count > 0)
            {
                int p = stack.Pop();
                if (mask[p] > 0) continue;
                mask[p] = 1;
                int x = p % width, y = p / width;
                if (x > 0 && keyed[p - 1] && mask[p - 1] == 0) stack.Push(p - 1);
                if (x < width - 1 && keyed[p + 1] && mask[p + 1] == 0) stack.Push(p + 1);
                if (y > 0 && keyed[p - width] && mask[p - width] == 0) stack.Push(p - width);
                if (y < height - 1 && keyed[p + width] && mask[p + width] == 0) stack.Push(p + width);
            }
        }
        else
        {
            for (int p = 0; p < keyed.Length; p++)
                if (keyed[p]) mask[p] = 1;
        }

        int radius = FeatherRadius(width, height);
        if (radius > 0) BoxBlur(mask, width, height, radius);
        return mask;
    }
}
