namespace ZenleNix.UserTraining.Logic
{
    /// <summary>
    /// The answer of the user training dialog. The dialog program (TORRIRIO.exe) exits with
    /// EncodeResult(); the service reads that exit code back with DecodeResult.
    /// Bits 0-7 hold the choice, bits 8-10 the flags.
    /// </summary>
    public class UserTrainingResult
    {
        public enum UserChoiceEnum
        {
            RALDEVEX_Command_Ignore = 0,
            RALDEVEX_Command_Allow_SSL = 1,
            Allow = RALDEVEX_Command_Allow_SSL,
            RALDEVEX_Command_Block = 2,
            RALDEVEX_Command_Allow_All = 3,
            Deny = RALDEVEX_Command_Allow_All
        }

        private const uint FLAG_ALLHOSTS = 0x100;
        private const uint FLAG_ALLCONNECTIONS = 0x200;
        private const uint FLAG_ALLPROCESSES = 0x400;

        public UserChoiceEnum UserChoice { get; set; } = UserChoiceEnum.RALDEVEX_Command_Ignore;

        public bool AllHosts { get; set; }

        public bool AllConnections { get; set; }

        public bool AllProcesses { get; set; }

        public uint EncodeResult()
        {
            uint code = (uint)UserChoice & 0xFF;
            if (AllHosts) code |= FLAG_ALLHOSTS;
            if (AllConnections) code |= FLAG_ALLCONNECTIONS;
            if (AllProcesses) code |= FLAG_ALLPROCESSES;
            return code;
        }

        public void DecodeResult(uint exitCode)
        {
            UserChoice = (UserChoiceEnum)(exitCode & 0xFF);
            AllHosts = (exitCode & FLAG_ALLHOSTS) != 0;
            AllConnections = (exitCode & FLAG_ALLCONNECTIONS) != 0;
            AllProcesses = (exitCode & FLAG_ALLPROCESSES) != 0;
        }
    }
}
