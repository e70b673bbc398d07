/*
 * Checks TeslaSysexPacket's byte layout: writing splits numbers into 7-bit groups, high group
 * first, and pads or cuts strings to a fixed width between 0xf0 and 0xf7, while reading takes the
 * groups low first.
 */
using bluemidi;
using Xunit;

public class SysexPacketTests
{
  [Fact]
  public void WritesSevenBitGroupsHighFirstAndFixedWidthStringsInsideTheFrame()
  {
    byte[] bytes = TeslaSysexPacket.start(6)
      .putUint14(300)
      .putUint21(300 + (5 << 14))
      .putString("ab", 4)
      .putString("abcdef", 4)
      .putBool(true)
      .end()
      .getBytes();

    // 300 is 2 * 128 + 44, so putUint14 gives 2, 44, and putUint21 puts group 5 ahead of them.
    Assert.Equal(new byte[] { 0xf0, 6, 2, 44, 5, 2, 44, (byte)'a', (byte)'b', 0, 0, (byte)'a', (byte)'b', (byte)'c', (byte)'d', 1, 0xf7 }, bytes);
  }

  [Fact]
  public void ReadsSevenBitGroupsLowFirstAndWholeFixedWidthStrings()
  {
    TeslaSysexPacket p = new TeslaSysexPacket(new byte[] { 44, 2, 44, 2, 5, (byte)'a', (byte)'b', 0, (byte)'z', 7 });

    Assert.Equal(300, p.getUint14());
    Assert.Equal(300 + (5 << 14), p.getUint21());
    Assert.Equal("ab", p.getNullTerminatedString(4));
    Assert.Equal(7, p.getUint7());
    Assert.Equal(0, p.remaining());
    // Reading past the end gives -1.
    Assert.Equal(-1, p.getUint7());
  }
}
