/*
 * Checks entity validation with a small Folder entity, the one-line text of ValidationResult, how
 * FaultNtt is built from exception chains, messages and validation reports, and that each error
 * code class returns the text its generated summaries show.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using BrimeRia.App.Base.BE;
using BrimeRia.Infra.Communication;
using BrimeRia.Infra.ExceptionHandling.Entities;
using Xunit;

namespace Backend.Tests.BrimeRia
{
    /// <summary>
    /// Evaluate's rules: a null or empty name is an Error, MandatoryValueMissing; a name over 8
    /// characters is a Warning, LengthExceedsMaximum.
    /// </summary>
    [DataContract(IsReference = true)]
    public class Folder : PersistentBusinessEntityBase<long>
    {
        [DataMember]
        public string Name { get; set; }

        public override void Evaluate(ValidationReport report)
        {
            if (string.IsNullOrEmpty(Name))
                report.Add(new ValidationResult { ResultType = ValidationResultType.Error, ID = ValidationResult.IDs.MandatoryValueMissing });
            else if (Name.Length > 8)
                report.Add(new ValidationResult { ResultType = ValidationResultType.Warning, ID = ValidationResult.IDs.LengthExceedsMaximum });
        }
    }

    public class EntityTests
    {
        [Fact]
        public void EvaluateReportsTheRulesAndValidateThrowsOnAnErrorOnly()
        {
            // "a long name" has 11 characters, so it gives a single warning, and Validate does not
            // throw on a warning.
            var folder = new Folder { Name = "a long name" };
            Assert.Equal(ValidationResultType.Warning, Assert.Single(folder.Evaluate()).ResultType);
            folder.Validate();
            // A new Folder has no name, so Validate throws with the one error in its report.
            var ex = Assert.Throws<ValidationException>(() => new Folder().Validate());
            Assert.Equal(ValidationResult.IDs.MandatoryValueMissing, Assert.Single(ex.Report).ID);
            // Deserializing a nameless Folder throws ValidationException; the test accepts it bare
            // or as the inner exception of a TargetInvocationException.
            var xml = DataContractSerializerXmlHelper<Folder>.GetDataContractXml(new Folder(), false);
            var thrown = Record.Exception(() => DataContractSerializerXmlHelper<Folder>.BuildFromDataContractXml(xml, false));
            Assert.IsType<ValidationException>((thrown as TargetInvocationException)?.InnerException ?? thrown);
        }

        [Fact]
        public void ValidationResultPrintsOneLine()
        {
            var result = new ValidationResult { ResultType = ValidationResultType.Error, ID = ValidationResult.IDs.LengthExceedsMaximum, Message = "too long" };
            Assert.Equal("Result Type='Error', Entity='', Code = 'Jallavex ErrorCode, VAL10019: LENGTH_EXCEEDS_MAXIMUM', Message='too long'", result.ToString());
        }

        [Theory]
        [InlineData(EnumSLWCFExceptionMode.Debug, true, "VAL10019", "too long")]
        [InlineData(EnumSLWCFExceptionMode.Info, false, "VAL10019", null)]
        [InlineData(EnumSLWCFExceptionMode.None, false, null, null)]
        public void FaultFromAnExceptionChainCopiesWhatItsModeSays(EnumSLWCFExceptionMode mode, bool debug, string innerCode, string innerDescription)
        {
            var detail = new FaultNtt("VAL10019 too long") { Id = Guid.NewGuid(), ErrorDescription = "too long" };
            // Thrown rather than only constructed, so the exception has the stack trace that Debug
            // mode is expected to copy.
            var ex = Record.Exception((Action)(() => throw new InvalidOperationException("outer", new FaultException<FaultNtt>(detail, "inner")) { HelpLink = "help" }));
            var fault = new FaultNtt(ex, mode);
            // The outer fault keeps message and type but no error code, whatever the mode.
            Assert.Equal(("outer", typeof(InvalidOperationException).FullName, null), (fault.Message, fault.Type, fault.ErrorCode));
            Assert.Equal((debug ? "help" : null, debug ? ex.StackTrace : null), (fault.HelpLink, fault.StackTrace));
            var inner = fault.InnerFault;
            // From the FaultException<FaultNtt> detail, Debug copies code, description and id,
            // Info only the code, None none of them.
            Assert.Equal(("inner", innerCode, innerDescription, debug ? detail.Id : Guid.Empty), (inner.Message, inner.ErrorCode, inner.ErrorDescription, inner.Id));
        }

        [Theory]
        [InlineData("denied: SEC10001 then VAL2", "SEC10001")]
        [InlineData("no code here", "no code here")]
        public void FaultFromAMessageTakesItsCode(string message, string code)
        {
            // "denied: SEC10001 then VAL2" yields SEC10001, not VAL2; a message with no code
            // yields the whole message.
            Assert.Equal(code, new FaultNtt(message).ErrorCode);
        }

        [Fact]
        public void FaultCarriesTheValidationReport()
        {
            var report = new ValidationReport { new ValidationResult { ResultType = ValidationResultType.Error } };
            Assert.Same(report, new FaultNtt(new ValidationException(report), EnumSLWCFExceptionMode.None).Report);
        }

        [Theory, InlineData(typeof(ErrorCodesApp)), InlineData(typeof(ErrorCodesSec)), InlineData(typeof(ErrorCodesVal))]
        public void ErrorCodesReturnTheTextsTheirSummariesShow(Type codes)
        {
            // Found by walking from the test output folder up two levels into the project's src
            // folder, so the test depends on that layout.
            var designer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "BrimeRia.Infra.ExceptionHandling.Entities", "src", codes.Name + ".Designer.cs");
            var summaries = Regex.Matches(File.ReadAllText(designer).Replace("///", ""), @"similar to\s+(.*?)\.\s*</summary>\s*public static string (\w+)", RegexOptions.Singleline);
            // Every public static string property needs one summary, and each summary's text must
            // equal that property's value.
            Assert.Equal(codes.GetProperties(BindingFlags.Public | BindingFlags.Static).Count(p => p.PropertyType == typeof(string)), summaries.Count);
            foreach (Match summary in summaries)
                Assert.Equal(Normalized(summary.Groups[1].Value), Normalized((string)codes.GetProperty(summary.Groups[2].Value).GetValue(null)));
        }

        static string Normalized(string text)
        {
            // Parsing inside an element turns XML escapes from the summaries into plain
            // characters; runs of whitespace collapse to one space and both ends are trimmed.
            return Regex.Replace(XElement.Parse("<t>" + text + "</t>").Value, @"\s+", " ").Trim();
        }
    }
}
