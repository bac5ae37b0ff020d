/*
 * Tests two helpers on their own: UrlHelper.GetURL, which reads the URL value out of a shortcut
 * file, and CollectionInfo, which counts the files in a folder, turns each processed file into
 * whole-percent progress, and gives up when its stop event is set.
 */
using System.IO;
using System.Threading;
using FavoritesExport;
using Xunit;

public class RuleTests
{
    [Theory]
    [InlineData("[InternetShortcut]\r\nURL=http://a/\r\nIconIndex=0\r\n", true, "http://a/")]
    [InlineData("[InternetShortcut]\r\nuRl=http://b/\r\n", true, "http://b/")]
    [InlineData("[DEFAULT]\r\nBASEURL=http://base/\r\n[InternetShortcut]\r\nURL=http://a/\r\n", true, "http://a/")]
    [InlineData("[InternetShortcut]\nURL=http://c/\n", false, "")]
    [InlineData("[InternetShortcut]\r\nIconIndex=0\r\n", false, "")]
    public void GetURLReadsTheUrlLine(string content, bool found, string expected)
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, content);
        string url;
        Assert.Equal(found, UrlHelper.GetURL(new FileInfo(path), out url));
        Assert.Equal(expected, url);
        File.Delete(path);
    }

    [Fact]
    public void CollectionInfoReportsOnlyWholePercentChangesAndStopsWhenAsked()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        for (var i = 0; i < 200; i++)
            File.WriteAllText(Path.Combine(dir.FullName, i + ".url"), "");
        // An unsignaled event means no stop has been asked for.
        var info = new CollectionInfo(new ManualResetEvent(false));
        info.Collect(dir.FullName);

        var percent = 0;
        // With 200 files, each increment adds 0.5%: the first call reaches 0.5 (false), the second
        // reaches 1 (true, percent 1), and the third reaches 1.5 (false).
        Assert.False(info.GetPercentsAfterIncrement(ref percent));
        Assert.True(info.GetPercentsAfterIncrement(ref percent));
        Assert.Equal(1, percent);
        Assert.False(info.GetPercentsAfterIncrement(ref percent));

        var stopped = new CollectionInfo(new ManualResetEvent(true));
        // An event that is already set makes Collect throw at once.
        Assert.Throws<ImmediateStopException>(() => stopped.Collect(dir.FullName));
        dir.Delete(true);
    }
}
