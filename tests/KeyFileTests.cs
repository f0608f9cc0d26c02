/*
 * Checks that the key-file entry points turn away input that is not a key, and that
 * License.CanUpdateWith accepts or refuses an offered license by product, used keys, version,
 * edition and status. The first test sends three byte arrays through the decoder factory and
 * through each LicenseCollection method that takes a file. The second builds License objects in
 * memory, so no decoding is involved.
 */
using System;
using System.IO;
using System.Text;
using SyviTra.Common;
using Xunit;

namespace SyviTra.Tests
{
    /// <summary>
    /// The key checks refuse what is not a key; what comes after a decoded key is tested with License objects built directly.
    /// </summary>
    public class KeyFileTests : FarmTest
    {
        [Fact]
        public void KeyFileApiRefusesFilesThatAreNotKeys()
        {
            // The trial makes sure the store is initialized and holds one license, so the final
            // Single check shows that no refused file added anything.
            AddTrial("OrgChart");
            byte[] empty = new byte[0];
            byte[] text = Encoding.ASCII.GetBytes("1 this text names a product key but is none");
            // Seed 7 gives the same bytes on every run, so the exception expected below is
            // repeatable.
            byte[] random = new byte[64];
            new Random(7).NextBytes(random);

            Assert.Null(KeyFileDecoderFactory.CreateFileDecoder(empty));
            Assert.Throws<InvalidDataException>(() => KeyFileDecoderFactory.CreateFileDecoder(random));
            // The text is given a decoder even though it is no key, so for this input the refusal
            // has to come from the add and verify methods.
            Assert.IsType<DefaultPlkFileDecoder>(KeyFileDecoderFactory.CreateFileDecoder(text));
            // The random bytes are left out of this loop and are passed only to VerifyPlkFile
            // below.
            foreach (byte[] file in new[] { empty, text })
            {
                Assert.Equal(LicenseOperation.Fail, LicenseCollection.AddOrUpdate(file, Token).Result);
                Assert.Equal(LicenseOperation.Fail, LicenseCollection.AddOrUpdate(file, true, Token).Result);
                Assert.Equal(LicenseOperation.Fail, LicenseCollection.CanAddOrUpdate(file, "OrgChart", new Version(2, 0), Token).Result);
            }

            foreach (byte[] file in new[] { empty, text, random })
            {
                // VerifyPlkFile returns false for all three inputs, including the random bytes
                // that make the factory throw.
                Assert.False(LicenseCollection.VerifyPlkFile(file, "OrgChart", new Version(2, 0), Token));
            }

            Assert.Single(new LicenseView().Licenses);
        }

        [Fact]
        public void CanUpdateWithFollowsTheVersionAndEditionRules()
        {
            // The existing license holds Plk "current" and lists "old1,old2" as keys already used.
            Func<LicenseEdition, LicenseStatus, License> existing = (edition, status) => new License
            {
                ProductName = "OrgChart", KeyVersion = new Version(2, 0), Edition = edition, Status = status, Plk = "current", UsedKeys = "old1,old2"
            };
            // The upper-case product name still matches "OrgChart", as the Update results below
            // show.
            Func<string, Version, LicenseEdition, License> offered = (plk, version, edition) => new License
            {
                ProductName = "ORGCHART", KeyVersion = version, Edition = edition, Plk = plk
            };
            License activatedFull = existing(LicenseEdition.Full, LicenseStatus.Activated);

            // A key found in UsedKeys is refused, and so is the key already in Plk on the next
            // line.
            Assert.Equal(LicenseOperation.Fail, activatedFull.CanUpdateWith(offered("old2", new Version(2, 0), LicenseEdition.Full)).Result);
            Assert.Equal(LicenseOperation.Fail, activatedFull.CanUpdateWith(offered("current", new Version(2, 0), LicenseEdition.Full)).Result);
            Assert.Equal(LicenseOperation.Fail, activatedFull.CanUpdateWith(offered("new", new Version(1, 0), LicenseEdition.Full)).Result);
            // A version 1.0 key is refused for an activated full license, but it updates a
            // not-activated trial or an expired full license.
            Assert.Equal(LicenseOperation.Update, existing(LicenseEdition.Trial, LicenseStatus.NotActivated).CanUpdateWith(offered("new", new Version(1, 0), LicenseEdition.Full)).Result);
            Assert.Equal(LicenseOperation.Update, existing(LicenseEdition.Full, LicenseStatus.Expired).CanUpdateWith(offered("new", new Version(1, 0), LicenseEdition.Full)).Result);
            // With the second argument true, the same offer that the trial accepted above is
            // refused.
            Assert.Equal(LicenseOperation.Fail, existing(LicenseEdition.Trial, LicenseStatus.NotActivated).CanUpdateWith(offered("new", new Version(1, 0), LicenseEdition.Full), true).Result);
            Assert.Equal(LicenseOperation.Fail, activatedFull.CanUpdateWith(offered("new", new Version(2, 0), LicenseEdition.Trial)).Result);
            // With true, version 3.0 is refused, while 2.0 and 2.1 pass. Without it, 3.0 passes.
            Assert.Equal(LicenseOperation.Fail, activatedFull.CanUpdateWith(offered("new", new Version(3, 0), LicenseEdition.Full), true).Result);
            Assert.Equal(LicenseOperation.Update, activatedFull.CanUpdateWith(offered("new", new Version(3, 0), LicenseEdition.Full)).Result);
            Assert.Equal(LicenseOperation.Update, activatedFull.CanUpdateWith(offered("new", new Version(2, 0), LicenseEdition.Full), true).Result);
            Assert.Equal(LicenseOperation.Update, activatedFull.CanUpdateWith(offered("new", new Version(2, 1), LicenseEdition.Full), true).Result);
            Assert.Equal(LicenseOperation.Fail, activatedFull.CanUpdateWith(new License { ProductName = "Sitemap", Plk = "new" }).Result);
        }
    }
}
