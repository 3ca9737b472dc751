/*
 * Stores device values and packs nDev0 and nDev1 into one 32-bit ID.
 */
namespace ValvoRix
{
  public class DEV_INF
  {
    public short nDev0;
    public short nDev1;
    public short nDev2;
    public int nFW_Ver;

    public int Seried_ID
    {
      get
      {
        // nDev0 fills the high 16 bits, and the ushort cast keeps a negative nDev1 from spilling
        // into them.
        return (int) (this.nDev0 << 16 & 4294901760L) + (int) (ushort) this.nDev1;
      }
    }
  }
}
