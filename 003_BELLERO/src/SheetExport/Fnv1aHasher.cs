namespace SheetExport
{
    internal sealed class Fnv1aHasher
    {
        ///<summary>Calculates the 32-bit FNV-1a hash of the specified text, taking each
        ///character of the string in turn. Returns 0 for a null text.</summary>
        internal static uint ComputeHash(string text)
        {
            var uiResult = default(uint);

            if (text != null)
            {
                // This is the FNV offset basis. A non-null text starts here, so it never shares
                // the null result of 0.
                uiResult = 0x811c9dc5;

                for (int iLength = 0; iLength < text.Length; iLength++)
                {
                    // Each char is a 16-bit code unit and is XORed in before the multiply, as
                    // FNV-1a requires. Unless overflow checking is on, the product wraps modulo
                    // 2^32.
                    uiResult = (text[iLength] ^ uiResult) * 0x1000193;
                }
            }

            return uiResult;
        }
    }
}
