namespace RotorExternalDataExchange.ASTM
{
    public enum E_AstmMode
    {
        None = 0,
        Import,
        Export
    }
}

namespace RotorExternalDataExchange
{
    // Codes of the information messages Rotor sends to the LIS (M|1|RI|<code>|<content>).
    public enum AstmRotorInfoCodes
    {
        ROTOR_IS_BUSY,
        FTP_DATA
    }
}
