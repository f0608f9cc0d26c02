/*
 * Turns a collection of strings into a hyphen-separated key with one hex part per non-empty
 * string. For each string, GetKeyPartforParameters weighs its characters with FindSum, subtracts
 * that weight from the seed, writes both numbers as zero-padded uppercase hex, and inverts every
 * bit by going through a binary string and back. Subclasses set Seed and MinimumKeyPartCharacters
 * in their constructors, and the parameter collection is fixed when the object is built, so
 * GenerateKey needs no other setup. All conversions use hand-written lookup switches, so the
 * helpers understand only the digits 0-9 and uppercase A-F.
 */
using System.Collections.Generic;
using System.Text;

using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;

using SyviTra.Common;

namespace SyviTra
{
    /// <summary>
    /// The keygenerator class.
    /// </summary>
    abstract class KeyGenerator
    {
        #region Private Data Member

        /// <summary>
        /// Input strings, one key part each. The second constructor stores the caller's collection
        /// itself, so later changes to it affect GenerateKey; null makes GenerateKey return an
        /// empty string.
        /// </summary>
        private ICollection<string> _params;
        /// <summary>
        /// The value each weight is subtracted from; it stays 0 unless a subclass sets it.
        /// </summary>
        private int _seed;
        /// <summary>
        /// Number of hex digits a part is padded to: n/2 rounded down for the weight and the rest
        /// for the difference, e.g. 3 gives 1 and 2, 7 gives 3 and 4.
        /// </summary>
        private int _minKeyPartCharacters;

        #endregion Private Data Member

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the KeyGenerator class.
        /// </summary>
        protected KeyGenerator()
        {
            // Starts empty, so a generator built this way yields an empty key unless items are
            // added to Parameters.
            this._params = new List<string>();
            // Default part length; DefaultUanGenerator raises it to 7.
            this._minKeyPartCharacters = 3;
        }

        /// <summary>
        /// Initializes a new instance of the KeyGenerator class.
        /// </summary>
        /// <param name="keyParameters"></param>
        protected KeyGenerator(ICollection<string> keyParameters)
        {
            this._params = keyParameters;
            this._minKeyPartCharacters = 3;
        }

        #endregion Constructors

        #region Protected Properties

        protected ICollection<string> Parameters
        {
            get
            {
                return this._params;
            }
        }

        protected int Seed
        {
            get
            {
                return this._seed;
            }
            set
            {
                this._seed = value;
            }
        }

        protected int MinimumKeyPartCharacters
        {
            get
            {
                return this._minKeyPartCharacters;
            }
            set
            {
                this._minKeyPartCharacters = value;
            }
        }

        #endregion Protected Properties

        #region Protected Methods

        /// <summary>
        /// Builds one part per non-empty parameter in enumeration order and puts a hyphen only
        /// between parts; e.g. "abc", "" and "x" give two parts joined as first-second. A null
        /// collection, an empty one, or one holding only empty strings all give an empty string.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public virtual string GenerateKey()
        {
            BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
            BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(TraceSeverity.Verbose, "GenerateKey method", typeof(LicenseCollection));

            if (this._params != null)
            {
                StringBuilder sbLicenseKey = new StringBuilder();
                bool first = true;
                foreach (string param in this._params)
                {
                    if(!string.IsNullOrEmpty(param))
                    {
                        // first is cleared only once a part is written, so skipped entries never
                        // cause a leading or doubled hyphen.
                        if (!first)
                        {
                            sbLicenseKey.Append("-");
                        }
                        first = false;
                        BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(TraceSeverity.Verbose, "Debug",
                            "SyviTra.KeyGenerator.GenerateKey(): param = " + param, this.GetType());

                        // Every part uses the same seed and minimum length, so two equal
                        // parameters yield two equal parts.
                        sbLicenseKey.Append(GetKeyPartforParameters(param, this._seed, this._minKeyPartCharacters));
                    }
                }
                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(TraceSeverity.Verbose, "sbLicenseKey.Length = " + sbLicenseKey.Length, this.GetType());
                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                return sbLicenseKey.ToString();
            }
            else
            {
                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(TraceSeverity.Verbose, "Debug",
                    "SyviTra.KeyGenerator.GenerateKey(): Key params are null.", this.GetType());
                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
            }
            return string.Empty;
        }
        #endregion Protected Methods

        #region Static Private Methods

        // builds the hexadecimal key part for a single parameter
        private static string GetKeyPartforParameters(string StrParameterName, int seed, int minKeyPartCharacters)
        {
            // Example with seed 100, parameter "abc" and 7 characters: the weight is 1+2+3 = 6 and
            // the difference 94; 6 pads to "006" and 94, hex 5E, pads to "005E"; inverting the
            // bits of "006005E" gives "FF9FFA1".
            int iSourceSum = 0;
            int iTargetSum = 0;

            iSourceSum = FindSum(StrParameterName);
            // If the weight exceeds the seed the difference is negative; GetHexFromDecimal returns
            // an empty string for it, so that half is padded to all zeros and becomes all F after
            // inversion.
            iTargetSum = seed - iSourceSum;

            string sourceHex = GetHexFromDecimal(iSourceSum);
            string targetHex;

            int minSourceLength = minKeyPartCharacters / 2;
            // Padding only adds digits: a number needing more than its minimum keeps them all, so
            // parts can exceed MinimumKeyPartCharacters, e.g. weight 4096 gives "1000" in a
            // 3-digit slot.
            sourceHex = AppendZeroAtStart(sourceHex, minSourceLength);

            targetHex = GetHexFromDecimal(iTargetSum);
            int minTargetLength = minKeyPartCharacters - minSourceLength;
            targetHex = AppendZeroAtStart(targetHex, minTargetLength);

            // Inverting every bit maps each hex digit d to 15 - d, e.g. 0 to F and 6 to 9, so the
            // part keeps its length.
            string onesComplement = GetOnesComplement(sourceHex + targetHex);
            string finalHex = GetHexFromBinary(onesComplement);

            return finalHex;
        }

        // Append 0 at start of hexa number to meet the length.
        // e.g. StrHexNumber = 1e30c, minimum length = 6 then returned value will be 01e30c.
        private static string AppendZeroAtStart(string StrHexNumber, int minLength)
        {
            // Strings already at or beyond minLength come back unchanged; the equality test is
            // only a shortcut, since the loop would not run for them either.
            int iStrHexNumberLength = StrHexNumber.Length;
            string appendedZeros = string.Empty;
            if (iStrHexNumberLength == minLength)
                return StrHexNumber;
            for (int i = 0; i < (minLength - iStrHexNumberLength); i++)
            {
                appendedZeros = appendedZeros + "0";
            }

            return appendedZeros + StrHexNumber;
        }

        // adds up the weights of the lower case letters and digits 1-9
        private static int FindSum(string StrSource)
        {
            // Lowercase a to z weigh 1 to 26 and digits 1 to 9 weigh 10 to 90; '0', uppercase
            // letters and every other character add 0, e.g. "a1B+" sums to 11, and an empty string
            // to 0.
            int iSum = 0;

            for (int i = 0; i < StrSource.Length; ++i)
            {
                switch (StrSource[i])
                {
                    // Lower Case
                    case 'a':
                        iSum += 1;
                        break;
                    case 'b':
                        iSum += 2;
                        break;
                    case 'c':
                        iSum += 3;
                        break;
                    case 'd':
                        iSum += 4;
                        break;
                    case 'e':
                        iSum += 5;
                        break;
                    case 'f':
                        iSum += 6;
                        break;
                    case 'g':
                        iSum += 7;
                        break;
                    case 'h':
                        iSum += 8;
                        break;
                    case 'i':
                        iSum += 9;
                        break;
                    case 'j':
                        iSum += 10;
                        break;
                    case 'k':
                        iSum += 11;
                        break;
                    case 'l':
                        iSum += 12;
                        break;
                    case 'm':
                        iSum += 13;
                        break;
                    case 'n':
                        iSum += 14;
                        break;
                    case 'o':
                        iSum += 15;
                        break;
                    case 'p':
                        iSum += 16;
                        break;
                    case 'q':
                        iSum += 17;
                        break;
                    case 'r':
                        iSum += 18;
                        break;
                    case 's':
                        iSum += 19;
                        break;
                    case 't':
                        iSum += 20;
                        break;
                    case 'u':
                        iSum += 21;
                        break;
                    case 'v':
                        iSum += 22;
                        break;
                    case 'w':
                        iSum += 23;
                        break;
                    case 'x':
                        iSum += 24;
                        break;
                    case 'y':
                        iSum += 25;
                        break;
                    case 'z':
                        iSum += 26;
                        break;
                    // Digits
                    case '1':
                        iSum += 10;
                        break;
                    case '2':
                        iSum += 20;
                        break;
                    case '3':
                        iSum += 30;
                        break;
                    case '4':
                        iSum += 40;
                        break;
                    case '5':
                        iSum += 50;
                        break;
                    case '6':
                        iSum += 60;
                        break;
                    case '7':
                        iSum += 70;
                        break;
                    case '8':
                        iSum += 80;
                        break;
                    case '9':
                        iSum += 90;
                        break;
                    default:
                        break;
                }
            }
            return iSum;
        }

        // reverses the string
        private static string Reverse(string strValue)
        {
            // Each call moves the first character behind the reversed remainder, so recursion
            // depth equals the length; callers here pass at most 8 hex digits, the length of the
            // largest Int32.
            if (strValue.Length == 0 || strValue.Length == 1)
                return strValue;

            return Reverse(strValue.Substring(1)) + strValue.Substring(0, 1);
        }

        // converts a hexadecimal string to the ones complement of its binary form
        private static string GetOnesComplement(string StrHexNumber)
        {
            string retvalue = string.Empty;
            // Characters other than '0' and '1' are dropped; since GetBinaryFromHex already drops
            // anything but 0-9 and A-F, lowercase hex digits would vanish from the result.
            string strBinaryNumber = GetBinaryFromHex(StrHexNumber);
            for (int i = 0; i < strBinaryNumber.Length; ++i)
            {
                if (strBinaryNumber[i] == '0')
                {
                    retvalue += "1";
                }
                else if (strBinaryNumber[i] == '1')
                {
                    retvalue += "0";
                }
            }
            return retvalue;
        }

        // converts and decimal to its equivalent hexadecimal number
        private static string GetHexFromDecimal(int SourceSum)
        {
            // Collects remainders modulo 16 as digits, least significant first, then reverses
            // them; e.g. 94 gives remainder 14 ("E") and then 5, "E5", reversed to "5E". Zero
            // gives "0"; a negative number gives an empty string because GetHexaDecimalCharacter
            // has no digit for it.
            string StrHexNumber = string.Empty;
            int quotient = 0;
            while (SourceSum >= 16)
            {
                quotient = SourceSum % 16;
                SourceSum /= 16;
                StrHexNumber += GetHexaDecimalCharacter(quotient);
            }
            StrHexNumber += GetHexaDecimalCharacter(SourceSum);

            //Return reverse of the hexa number
            return Reverse(StrHexNumber);
        }

        //converts the passed integer into its equivalent hexa number
        private static string GetHexaDecimalCharacter(int Source)
        {
            // Values 0 to 15 map to one uppercase hex digit; anything outside that range gives an
            // empty string rather than an error.
            int source = Source;
            switch (source)
            {
                case 0:
                    return "0";
                case 1:
                    return "1";
                case 2:
                    return "2";
                case 3:
                    return "3";
                case 4:
                    return "4";
                case 5:
                    return "5";
                case 6:
                    return "6";
                case 7:
                    return "7";
                case 8:
                    return "8";
                case 9:
                    return "9";
                case 10:
                    return "A";
                case 11:
                    return "B";
                case 12:
                    return "C";
                case 13:
                    return "D";
                case 14:
                    return "E";
                case 15:
                    return "F";
                default:
                    return "";
            }
        }

        // converts a hexadecimal number (0-9 and A-F) to its equivalent binary number
        private static string GetBinaryFromHex(string StrHexNumber)
        {
            // Each recognised digit becomes exactly four bits, most significant first; lowercase
            // a-f and other characters add nothing, so the result is four times as long as the
            // count of recognised digits.
            string retvalue = string.Empty;

            for (int i = 0; i < StrHexNumber.Length; ++i)
            {
                switch (StrHexNumber[i])
                {
                    case '0':
                        retvalue += "0000";
                        break;
                    case '1':
                        retvalue += "0001";
                        break;
                    case '2':
                        retvalue += "0010";
                        break;
                    case '3':
                        retvalue += "0011";
                        break;
                    case '4':
                        retvalue += "0100";
                        break;
                    case '5':
                        retvalue += "0101";
                        break;
                    case '6':
                        retvalue += "0110";
                        break;
                    case '7':
                        retvalue += "0111";
                        break;
                    case '8':
                        retvalue += "1000";
                        break;
                    case '9':
                        retvalue += "1001";
                        break;
                    case 'A':
                        retvalue += "1010";
                        break;
                    case 'B':
                        retvalue += "1011";
                        break;
                    case 'C':
                        retvalue += "1100";
                        break;
                    case 'D':
                        retvalue += "1101";
                        break;
                    case 'E':
                        retvalue += "1110";
                        break;
                    case 'F':
                        retvalue += "1111";
                        break;
                }
            }

            return retvalue;
        }

        /// <summary>
        /// Reads the bits four at a time from the left and drops a trailing group shorter than
        /// four; output from GetOnesComplement is always a multiple of four long, so nothing is
        /// lost on that path.
        /// </summary>
        private static string GetHexFromBinary(string StrBinaryNumber)
        {
            string strHexNumber = string.Empty;

            while (StrBinaryNumber.Length >= 4)
            {
                string digitGroup = StrBinaryNumber.Substring(0, 4);
                strHexNumber += GetEquivalentHexaDecimalCharacter(digitGroup);
                StrBinaryNumber = StrBinaryNumber.Substring(4);
            }

            return strHexNumber;
        }

        // returns the equivalent hexadecimal number for the binary numbers.
        private static string GetEquivalentHexaDecimalCharacter(string StrBinaryDigitGroup)
        {
            // Any string that is not exactly four characters of 0 and 1 gives an empty string.
            string source = StrBinaryDigitGroup;
            switch (source)
            {
                case "0000":
                    return "0";
                case "0001":
                    return "1";
                case "0010":
                    return "2";
                case "0011":
                    return "3";
                case "0100":
                    return "4";
                case "0101":
                    return "5";
                case "0110":
                    return "6";
                case "0111":
                    return "7";
                case "1000":
                    return "8";
                case "1001":
                    return "9";
                case "1010":
                    return "A";
                case "1011":
                    return "B";
                case "1100":
                    return "C";
                case "1101":
                    return "D";
                case "1110":
                    return "E";
                case "1111":
                    return "F";
                default:
                    return string.Empty;
            }
        }

        #endregion Static Private methods
    }
}
