/*
 * Checks one image file named on the command line and reports the result only through the process
 * exit code, where zero means it passed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
class Program
{
	static void Main(string[] args)
	{
		try
        {
			// 指示データファイル未指定
			if (args.Length != 1)
			{
				Environment.Exit(255);
			}

			// ファイルの存在確認
			if (File.Exists(args[0]) == false)
			{
				Environment.Exit(1);
			}
			
			FileInfo fi = new FileInfo(args[0]);
			
			// ファイルのサイズ確認
			if (fi.Length > 61440)
			{
				// The limit is 60 KiB, so a file of exactly 61440 bytes still passes.
				Environment.Exit(2);
			}
			
			// 指定ファイルの形式確認
			Bitmap bmp = new Bitmap(args[0]);

			if (
				(bmp.RawFormat.Equals(ImageFormat.Bmp) ||
				 bmp.RawFormat.Equals(ImageFormat.Gif) ||
				 bmp.RawFormat.Equals(ImageFormat.Jpeg))
				 == false)
			{
				Environment.Exit(3);
			}
		}
		catch (Exception)
		{
			// This also covers a file that exists but cannot be decoded as an image.
			Environment.Exit(4);
		}

		// 正常終了
		Environment.Exit(0);
	}
}
