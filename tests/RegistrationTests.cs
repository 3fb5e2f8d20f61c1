/*
 * Submits an offline registration record as JSON, reads it back and deletes it, checks that
 * records without an email address are refused, and checks the registration checksum's form and
 * its handling of case.
 */
using System.Collections.Generic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// D10: the offline registration record and its checksum, through the page's calls.
    /// </summary>
    public class RegistrationTests
    {
        [Fact]
        public void D10_RecordIsSubmittedReadBackAndDeleted()
        {
            string record = "{\"EMAL\": \"ann@example.com\", \"SRNM\": \"SN123\", \"NAME\": \"Ann\"}";
            // Submitting returns true for a record that has an email address.
            Assert.True(Daltaza.Call<bool>("submitOfflineRegistration", record));

            Dictionary<string, string> saved = Daltaza.Call<Dictionary<string, string>>("getSavedRegistration");
            Assert.Equal("ann@example.com", saved["EMAL"]);
            Assert.Equal("Ann", saved["NAME"]);

            Daltaza.Call("deleteSavedRegistration");
            // Once deleted, the saved record reads as JSON null.
            Assert.Equal("null", Daltaza.Call("getSavedRegistration"));
        }

        [Fact]
        public void RecordWithoutEmailIsRefused()
        {
            // Deleting first makes the final null check reflect these refusals rather than a
            // record left by another test.
            Daltaza.Call("deleteSavedRegistration");
            // An empty email and a missing one are both refused.
            Assert.False(Daltaza.Call<bool>("submitOfflineRegistration", "{\"EMAL\": \"\", \"SRNM\": \"SN123\"}"));
            Assert.False(Daltaza.Call<bool>("submitOfflineRegistration", "{\"SRNM\": \"SN123\"}"));
            Assert.Equal("null", Daltaza.Call("getSavedRegistration"));
        }

        [Fact]
        public void ChecksumIgnoresCaseAndNeedsBothFields()
        {
            string lower = Daltaza.Call<string>("getRegChecksum", "{\"EMAL\": \"ann@example.com\", \"SRNM\": \"sn123\"}");
            string upper = Daltaza.Call<string>("getRegChecksum", "{\"EMAL\": \"ANN@EXAMPLE.COM\", \"SRNM\": \"SN123\"}");
            // The checksum is 32 lowercase hex characters.
            Assert.Matches("^[0-9a-f]{32}$", lower);
            // Upper and lower case give the same checksum, in both the email and the serial.
            Assert.Equal(lower, upper);
            Assert.NotEqual(lower, Daltaza.Call<string>("getRegChecksum", "{\"EMAL\": \"bob@example.com\", \"SRNM\": \"SN123\"}"));
            // Without SRNM, the checksum is empty.
            Assert.Equal("", Daltaza.Call<string>("getRegChecksum", "{\"EMAL\": \"ann@example.com\"}"));
        }
    }
}
