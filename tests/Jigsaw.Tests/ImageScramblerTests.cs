/*
 * Checks that reading a picture file through ImageScrambler leaves it stored scrambled yet decodes
 * to the same pixels, and that an unreadable file is deleted.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ImageScramblerTests
{
	static string NewFolder()
	{
		string folder = GameFixture.NewFolder("scrambler");
		GameHost.Reset(folder);
		return folder;
	}

	[Fact]
	public void AnImageIsKeptScrambledAndReadBackWithTheSamePixels()
	{
		string file = Path.Combine(NewFolder(), "Thumb-Pack5-2.jpg");
		Texture2D picture = new Texture2D(32, 32);
		for (int y = 0; y < 32; y++)
		{
			for (int x = 0; x < 32; x++)
			{
				picture.SetPixel(x, y, x < 16 ? Color.red : Color.green);
			}
		}
		picture.Apply();
		byte[] plain = picture.EncodeToJPG();
		File.WriteAllBytes(file, plain);

		// The first read rewrites the plain JPG in scrambled form, and the second read decodes
		// that stored form.
		Texture2D first = ImageScrambler.CreateTextureFromFile(file);
		byte[] kept = File.ReadAllBytes(file);
		Texture2D second = ImageScrambler.CreateTextureFromFile(file);

		Assert.True(ImageScrambler.IsScrambled(kept));
		Assert.NotEqual(plain[..100], kept[..100]);
		Assert.Equal(32, second.width);
		Assert.Equal(first.GetPixels32(), second.GetPixels32());
		// The thresholds allow for JPG loss: the left half stays mostly red and the right half
		// mostly green.
		Assert.True(second.GetPixel(4, 4).r > 0.8f && second.GetPixel(28, 4).g > 0.8f);
	}

	[Fact]
	public void AFileThatIsNoImageIsDeleted()
	{
		string file = Path.Combine(NewFolder(), "Preview-Pack5-2.jpg");
		File.WriteAllBytes(file, new byte[300]);

		Texture2D texture = ImageScrambler.CreateTextureFromFile(file);

		// A texture at most 8 wide still comes back, and the file itself is removed.
		Assert.True(texture.width <= 8);
		Assert.False(File.Exists(file));
	}
}
