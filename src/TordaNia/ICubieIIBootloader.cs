/*
 * Bootloader command handlers, each taking the raw command message bytes. The module controller
 * handlers cover start, write page chunk, flash page and finalize, and the Cubie II handlers cover
 * start, erase block, write block, finalize and reset.
 */
namespace TordaNia {
    public interface ICubieIIBootloader
    {
        void DCHStartModuleControllerBootloader(byte[] commandMessage);

        void DCHModuleControllerBootloaderWritePageChunk(byte[] commandMessage);

        void DCHModuleControllerBootloaderFlashPage(byte[] commandMessage);

        void DCHModuleControllerBootloaderFinalize(byte[] commandMessage);

        void DCHStartCubieIIBootloader(byte[] commandMessage);

        void DCHCubieIIEraseBlock(byte[] commandMessage);

        void DCHCubieIIWriteBlock(byte[] commandMessage);

        void DCHCubieIIFinalize(byte[] commandMessage);

        void DCHCubieIIReset(byte[] commandMessage);
    }
}
