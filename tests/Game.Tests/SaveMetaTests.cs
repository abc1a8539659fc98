using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Helpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SaveMetaTests
{
    [Fact]
    public void MetaWrittenWithBinaryFormatterReadsBack()
    {
        var date = new DateTime(2026, 3, 4, 5, 6, 7);
        var meta = new SaveLoadData("Quest_1", "/elsewhere/abc.data", new byte[] { 1, 2 }, 2, date, ChaptersSettings.Chapters.BlissfulSleep).GetMeta();
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
        using (var stream = File.Create(path))
            new BinaryFormatter().Serialize(stream, meta);

        var data = new SaveLoadData(path);
        File.Delete(path);

        Assert.True(data.Valid);
        Assert.Equal(SaveLoadData.LAST_VERSION, data.version);
        Assert.Equal("Quest_1", data.name);
        Assert.Equal(2, data.mode);
        Assert.Equal(date, data.date);
        Assert.Equal(ChaptersSettings.Chapters.BlissfulSleep, data.chapter);
        Assert.Equal(Path.Combine(Path.GetDirectoryName(path), "abc.data"), data.file);
    }

    [Fact]
    public void CompressedBufferInflatesToTheOriginal()
    {
        var bytes = new byte[5000];
        for (int i = 0; i < bytes.Length; i++)
            bytes[i] = (byte)(i % 7 * 31);

        var packed = CompressHelper.DeflateBuffer(bytes);

        Assert.True(packed.Length < bytes.Length);
        Assert.Equal(bytes, CompressHelper.InflateBuffer(packed));
    }
}
