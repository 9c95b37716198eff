/*
 * Per-currency data holder for account, cash and total amounts; nothing here computes the total.
 */
namespace MiniFrameS3.Components.Shared
{
    public class StavFinProstredkuRecord
    {
        public string Mena { get; set; }

        public decimal CastkaUcet { get; set; }
        
        public decimal CastkaHotovost { get; set; }

        public decimal CastkaCelkem { get; set; }
    }
}
