using System;
using System.IO;
using System.Text;

namespace Winamp
{
	partial class Subclass
	{
		/// <summary>
		/// Bit 1: an http URL, a stream. Bit 2: a playlist that RadioRipper takes, m3u or pls in the
		/// three characters after the last dot.
		/// </summary>
		uint parseUri(string value)
		{
			uint flag = 0;
			int i = value.LastIndexOf('.') + 1;

			if (value.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
			{
				flag |= 1u;
			}
			if (0 != i && i + 3 <= value.Length &&
				(0 == String.Compare(value, i, "m3u", 0, 3, true) || 0 == String.Compare(value, i, "pls", 0, 3, true)))
			{
				flag |= 2u;
			}
			return flag;
		}

		/// <summary>
		/// Hands the streams of Winamp's playlist, with their titles, to RadioRipper as an M3U file
		/// </summary>
		void execPlaylist()
		{
			StringBuilder m3u = new StringBuilder("#EXTM3U\n");
			int count = GetListLength();
			int streams = 0;

			for (int i = 0; i < count; i++)
			{
				string file = GetPlaylistFile(i);
				if (0 != (1u & parseUri(file)))
				{
					m3u.AppendFormat("#EXTINF:-1,{0}\n{1}\n", GetPlaylistTitle(i), file);
					streams++;
				}
			}
			if (0 != streams)
			{
				string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".m3u");
				File.WriteAllText(path, m3u.ToString());
				execUri(path);
			}
		}
	}
}
