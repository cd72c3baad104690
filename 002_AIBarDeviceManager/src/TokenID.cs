/*
 * Get and Set tokens go in command byte 4; HidDevice counts a reply as successful only when byte 3
 * holds Token_Data or Token_Ack.
 */
namespace AIBarDeviceManager
{
    public class TokenID
    {
        public const byte Token_Get = 0x01;
        public const byte Token_Set = 0x02;
        public const byte Token_Exchange = 0x03;
        public const byte Token_Data = 0x81;
        public const byte Token_Ack = 0x82;
        public const byte Token_Nak = 0x83;
        public const byte Token_Stall = 0x84;
    }
}
