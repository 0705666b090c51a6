/*
 * Checks the log writer, the static frame-rate limits, the big-endian framing of messages and the
 * point helpers. Each test builds its own objects, and the only shared state, IServerDef.FPS, is
 * put back to 1.
 */
using System.Drawing;
using System.IO;
using PWCore.IO;
using Xunit;

namespace PWCore.Tests
{
    public class IOTests
    {
        [Fact]
        public void LogWriteLine_PrefixesEveryLine_AndKeepsAllThatItWrote()
        {
            string text;
            using (TestLog log = new TestLog("test.log"))
            {
                log.WriteLine("a\nb");
                log.Registed(1, "bot");
                text = log._logString;
            }
            Assert.StartsWith("######################################################################" + System.Environment.NewLine
                + "##This is a log file" + System.Environment.NewLine, text);
            // Each line of the message gets its own "#" prefix, so "a\nb" becomes "#a\n#b", and
            // the message ends with Environment.NewLine.
            Assert.EndsWith("#a\n#b" + System.Environment.NewLine + "#Client index: 1 is registed with name bot"
                + System.Environment.NewLine, text);
            Assert.Equal(text, File.ReadAllText("test.log"));
        }

        [Fact]
        public void Fps_MovesByOne_WithinOneToFifteen()
        {
            try
            {
                IServerDef.FPS = 14;
                IServerDef.AddFPS();
                IServerDef.AddFPS();
                Assert.Equal(15, IServerDef.FPS);
                IServerDef.FPS = 2;
                IServerDef.DecFPS();
                IServerDef.DecFPS();
                Assert.Equal(1, IServerDef.FPS);
            }
            finally
            {
                // FPS is static, and the window tests expect it to start at 1.
                IServerDef.FPS = 1;
            }
        }

        [Fact]
        public void BufferManager_FramesCodeSizeAndPayload_BigEndian()
        {
            byte[] buffer = new byte[2048];
            cBufferManager.SetCode(ref buffer, 0x01020304);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { buffer[0], buffer[1], buffer[2], buffer[3] });
            Assert.Equal(0x01020304, cBufferManager.GetCode(buffer));

            cBufferManager.SetCode(ref buffer, IComState.CLIENT_PLAYING);
            cBufferManager.SetParam(ref buffer, System.Text.Encoding.ASCII.GetBytes("go\n"));
            // The expected value is an 11-byte array, so SetParam replaces the 2048-byte buffer
            // with one of 8 header bytes plus the payload: code 5, size 3, then "go\n".
            Assert.Equal(new byte[] { 0, 0, 0, 5, 0, 0, 0, 3, (byte)'g', (byte)'o', (byte)'\n' }, buffer);
            Assert.Equal("go\n", cBufferManager.GetParam(buffer));
        }

        [Fact]
        public void BufferManager_GetParam_ClampsABadSize()
        {
            // The size field reads as 2304 but only 2 bytes follow, so just those are returned;
            // the all-0xFF size below reads as -1 and gives an empty string.
            byte[] tooLarge = { 0, 0, 0, 5, 0, 0, 9, 0, (byte)'a', (byte)'b' };
            Assert.Equal("ab", cBufferManager.GetParam(tooLarge));
            byte[] negative = { 0, 0, 0, 5, 255, 255, 255, 255, (byte)'a' };
            Assert.Equal("", cBufferManager.GetParam(negative));
        }

        [Fact]
        public void PointMath_RotatesAboutAnOrigin_AndRoundsBoundsToEven()
        {
            Assert.Equal(System.Math.PI, PointMath.DegreeToRadian(180), 10);
            // Relative to (1,1) the point is (1,0); turned by 90 degrees it becomes (0,1), which
            // is (1,2) once the origin is added back.
            PointF rotated = PointMath.RotatePoint(new PointF(2, 1), new PointF(1, 1), 90);
            Assert.Equal(1, rotated.X, 4);
            Assert.Equal(2, rotated.Y, 4);
            PointF[] points = { new PointF(1, 0), new PointF(0, 2) };
            PointMath.RotatePoints(points, 180);
            Assert.Equal(-1, points[0].X, 4);
            Assert.Equal(-2, points[1].Y, 4);

            PointF[] corners = { new PointF(5, 7), new PointF(2.5f, 3.5f), new PointF(4, 5) };
            Assert.Equal(new RectangleF(2.5f, 3.5f, 2.5f, 3.5f), PointMath.GetBoundsF(corners));
            // The float bounds 2.5, 3.5, 2.5, 3.5 round half to even, giving 2, 4, 2, 4.
            Assert.Equal(new Rectangle(2, 4, 2, 4), PointMath.GetBounds(corners));
        }

        private class TestLog : cLog
        {
            public TestLog(string path) : base(path)
            {
            }
        }
    }
}
