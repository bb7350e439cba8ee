/*
 * Declares the available output types as a two-value enum.
 */
namespace MidaDex.NetStandard.Aztec.FontEncoder
{
    public enum OutputTypes
    {
       /// <summary>
       /// Value zero, so unset fields default to this member.
       /// </summary>
       IDA2DFont,
       IDAMonospaceFont,
    }
}
