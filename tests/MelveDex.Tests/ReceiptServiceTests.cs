/*
 * Calls the static helpers of ReceiptService directly, with no plugin involved: padding and
 * centring text to a width, wrapping words into receipt lines, the rule for when a customer copy
 * must be printed, and adding a line to a Receipt passed by ref.
 */
using System.Linq;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using Xunit;

namespace MelveDex.Tests
{
    public class ReceiptServiceTests
    {
        [Fact]
        public void AlignLinePadsRightTextToTheWidthOrWrapsIt()
        {
            // "Total" (5) plus "9.99" (4) in width 20 leaves 11 spaces between them; at width 17
            // the label alone fills the width, so the right text moves to a new line after a
            // newline.
            Assert.Equal("Total           9.99", ReceiptService.AlignLine("Total", "9.99", 20));
            Assert.Equal("A very long label\n9.99", ReceiptService.AlignLine("A very long label", "9.99", 17));
            // In the three-part form, A goes at the left, R at the right and MID in between, here
            // with 3 spaces before it and 4 after in width 12; CenterLine puts (10 − 3) / 2 = 3
            // spaces before ABC and pads nothing after it.
            Assert.Equal("A   MID    R", ReceiptService.AlignLine("A", "MID", "R", 12));
            Assert.Equal("   ABC", ReceiptService.CenterLine("ABC", 10));
        }

        [Fact]
        public void AlignLineKeepsALeftTextThatReachesPastTheCentre()
        {
            // The 17-character left text already passes the middle of 24, so "C" follows it
            // directly instead of being centred: 17 + 1 + 1 space + 5 = 24.
            Assert.Equal("4111111111111111 C CONTO", ReceiptService.AlignLine("4111111111111111 ", "C", "CONTO", 24));
        }

        [Fact]
        public void SplitStringOnSpacePacksWordsAndCutsLongOnes()
        {
            // At width 9, "one two" (7) fits but adding "three" would not, the double space adds
            // no empty word, and the 10-letter word is cut into 9 letters and 1.
            var lines = ReceiptService.SplitStringOnSpace("one two  three abcdefghij", 9).Select(l => l.Line).ToList();
            Assert.Equal(new[] { "one two", "three", "abcdefghi", "j" }, lines);
        }

        [Fact]
        public void CustomerCopyIsMandatoryWhenNotApprovedOrSigned()
        {
            Assert.True(ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(new TransactionResponse { AuthorizationStatus = AuthorizationStatus.Declined }));
            Assert.True(ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(new TransactionResponse { AuthorizationStatus = AuthorizationStatus.Approved, VerificationMethod = EFTVerificationMethod.Signature }));
            Assert.False(ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(new TransactionResponse { AuthorizationStatus = AuthorizationStatus.Approved, VerificationMethod = EFTVerificationMethod.OnlinePIN }));
        }

        [Fact]
        public void CreateLineAddsTheLineToTheReceipt()
        {
            var receipt = new Receipt();
            ReceiptService.CreateLine("HELLO", ref receipt);
            Assert.Equal("HELLO", receipt.Lines.Last().Line);
        }
    }
}
