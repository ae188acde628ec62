/*
 * Tests the static helpers of MesaUtilsBase and their extension methods: parsing with fallbacks,
 * rounding down or up to a given number of places, enum descriptions and flag checks, the add
 * overloads of CBKeyValuePairCollection, appending to the debug log, and finding a
 * SecurityException among inner exceptions.
 */
using System;
using System.IO;
using Domain.GalreTec;
using MesaUtilities;
using Xunit;

namespace Tests
{
    public class MesaUtilsBaseTests
    {
        [Fact]
        public void ParsingFallsBackToTheDefaultAndDatesToMinValue()
        {
            // Both empty and unreadable text give DateTime.MinValue rather than throwing.
            Assert.Equal(DateTime.MinValue, MesaUtilsBase.ParseDate(""));
            Assert.Equal(DateTime.MinValue, MesaUtilsBase.ParseDate("not a date"));
            Assert.Equal(new DateTime(2026, 3, 1, 10, 30, 0), MesaUtilsBase.ParseDate("2026-03-01T10:30:00"));
            // A null value falls back to the given default, while a readable value, here an int,
            // is used as it is.
            Assert.Equal(-1, MesaUtilsBase.ParseInteger(null, -1));
            Assert.Equal(7, MesaUtilsBase.ParseInteger(7, -1));
            // Decimal equality ignores trailing zeros, so "12.50" matches 12.5m.
            Assert.Equal(12.5m, MesaUtilsBase.ParseDecimal("12.50", 0));
            // Unreadable text falls back to the default true, but a readable "False" wins over
            // that default.
            Assert.True(MesaUtilsBase.ParseBoolean("unreadable", true));
            Assert.False(MesaUtilsBase.ParseBoolean("False", true));
            Assert.Equal(Guid.Empty, "x".ParseGuid());
        }

        [Fact]
        public void RoundingGoesDownOrUpAtThePlaces()
        {
            // 9.9999 to 2 places goes down to 9.99, not up to 10.00; these are the same numbers as
            // the convenience fee test in OnlinePaymentProcessorTests.cs.
            Assert.Equal(9.99m, MesaUtilsBase.RoundDecimalDown(9.9999m, 2));
            // 1.2987 is 9.99 x 0.13, and it goes up to 1.30.
            Assert.Equal(1.30m, MesaUtilsBase.RoundDecimalUp(1.2987m, 2));
        }

        [Fact]
        public void EnumsGiveTheirDescriptionOrNameAndFlags()
        {
            // ReadOnly gives a spaced description, while Public gives its own name.
            Assert.Equal("Read Only", AccessLevel.ReadOnly.GetEnumDescription());
            Assert.Equal("Public", AccessLevel.Public.GetEnumDescription());
            // The setting is passed as an int; Both includes the Trust flag, while Operating does
            // not.
            Assert.True(MesaUtilsBase.EnumHasSetting((int)PaymentProcessorAccountType.Both, PaymentProcessorAccountType.Trust));
            Assert.False(MesaUtilsBase.EnumHasSetting((int)PaymentProcessorAccountType.Operating, PaymentProcessorAccountType.Trust));
        }

        [Fact]
        public void TheThreeAddFormsKeyTheValue()
        {
            CBKeyValuePairCollection values = new CBKeyValuePairCollection();
            values.Add(new CBKeyValuePair("a", "1"));
            values.Add("b", "2");
            values.Add(15, 3, "3");

            Assert.Equal(new[] { "a", "b", 15.GetFieldId(3) }, values.ConvertAll(x => x.Key));
            Assert.NotEqual(15.GetFieldId(3), 16.GetFieldId(3));
            Assert.Equal(new[] { "1", "2", "3" }, values.ConvertAll(x => x.Value));
        }

        [Fact]
        public void TheDebugLogIsAppended()
        {
            // GetTempFileName creates an empty file, so the two writes give exactly two lines.
            string path = Path.GetTempFileName();
            MesaUtilsBase.WriteToDebugLog("first", path);
            MesaUtilsBase.WriteToDebugLog("second", path);

            string[] lines = File.ReadAllLines(path);
            // The file is deleted before the asserts so it is gone even when one of them fails.
            File.Delete(path);
            Assert.Equal(2, lines.Length);
            // EndsWith leaves room for whatever the log puts before each message.
            Assert.EndsWith("first", lines[0]);
            Assert.EndsWith("second", lines[1]);
        }

        [Fact]
        public void ASecurityExceptionIsFoundAmongTheInnerOnes()
        {
            ZenreZo.SecurityException denied = new ZenreZo.SecurityException("Access denied");
            ZenreZo.SecurityException found;

            // Found two levels down the inner exception chain.
            Assert.True(ZenreZo.SecurityException.IsSecurityException(new Exception("outer", new Exception("middle", denied)), out found));
            Assert.Same(denied, found);
            Assert.False(ZenreZo.SecurityException.IsSecurityException(new Exception("plain"), out found));
            // When nothing is found, the out value is null.
            Assert.Null(found);
        }
    }
}
