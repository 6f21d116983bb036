using System;
using System.IO;
using System.Reflection;
using System.Resources;
using Xunit;

namespace AddMusicMsxBos.Tests
{
    // One class, so that its tests run one at a time: each makes its own folder the current directory.
    public class ProgramTests : IDisposable
    {
        static readonly Assembly program = Assembly.Load( "AddMusicMsxBos" );
        static readonly ResourceManager resources = new ResourceManager( "MakeMusicBosconianMsx.Properties.Resources", program );
        /// <summary>
        /// These three arrays are parallel: index i names the output file, the resource suffix and
        /// the image size for the same target.
        /// </summary>
        static readonly string[] datNames = { "BOSCONFM.ROM", "BOSCONSC.ROM", "BOSCONDS.DAT" };
        static readonly string[] datTypes = { "fm", "scc", "dsk" };
        static readonly int[] datSizes = { 0x80000, 0x60000, 0x38000 };

        readonly string oldDir = Environment.CurrentDirectory;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;
        readonly byte[] rom = new byte[ 0x8000 ];

        public ProgramTests()
        {
            // The fixed seed gives the same ROM contents on every run.
            new Random( 1 ).NextBytes( rom );
            // Main reads and writes bare file names, so they resolve inside this folder.
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
            Directory.Delete( dir, true );
        }

        // Runs the program's own Main and returns what it printed.
        static string Run( params string[] args )
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Swapped before Main runs so its console output is captured; the finally block
            // restores the console even if Main throws.
            Console.SetOut( output );
            try
            {
                program.EntryPoint.Invoke( null, new object[] { args } );
            }
            finally
            {
                Console.SetOut( console );
            }
            return output.ToString();
        }

        [Fact]
        public void WritesThreeImagesAndTheLoader()
        {
            File.WriteAllBytes( "BOSCONIA.ROM", rom );

            string output = Run();

            // offset, value of each patch
            int[] patches = { 0x37, 0x80, 0x38, 0x5b, 0x3aa, 0xb4, 0x3ab, 0x5b, 0x3c7, 0xb4, 0x3c8, 0x5b,
                              0x717, 0xb8, 0x718, 0x5b, 0x71a, 0x12, 0x1afe, 0xc3, 0x1aff, 0xb0 };
            // The array holds offset and value pairs, so it steps by two.
            for( int p = 0; p < patches.Length; p += 2 ) {
                rom[ patches[ p ] ] = (byte)patches[ p + 1 ];
            }
            string lines = "";
            for( int i = 0; i < 3; ++i ) {
                lines += "BOSCONIA.ROM -> " + datNames[ i ] + Environment.NewLine;
                // Bytes that no copy below covers stay zero up to the full image size.
                byte[] expected = new byte[ datSizes[ i ] ];
                // Patched ROM bytes go below 0x1b80, the driver goes at 0x1b80, ROM 0x4000-0x7fff
                // stays in place, and sound data starts at 0x8000.
                Array.Copy( rom, expected, 0x1b80 );
                ( (byte[])resources.GetObject( "driver_" + datTypes[ i ] ) ).CopyTo( expected, 0x1b80 );
                Array.Copy( rom, 0x4000, expected, 0x4000, 0x4000 );
                ( (byte[])resources.GetObject( "snddat_" + datTypes[ i ] ) ).CopyTo( expected, 0x8000 );
                Assert.Equal( expected, File.ReadAllBytes( datNames[ i ] ) );
            }
            Assert.Equal( lines, output );
            Assert.Equal( (byte[])resources.GetObject( "BOSCONDS_loader" ), File.ReadAllBytes( "BOSCONDS.BIN" ) );
        }

        [Fact]
        public void Z80InAnyCaseTurnsOffTheTurboRTweakAndOtherArgumentsAreIgnored()
        {
            File.WriteAllBytes( "BOSCONIA.ROM", rom );

            string output = Run( "Z80" );

            for( int i = 0; i < 3; ++i ) {
                Assert.Contains( "BOSCONIA.ROM -> " + datNames[ i ] + " (No optimized for turboR)" + Environment.NewLine, output );
                // 0x1c1f is driver offset 0x9f, because the driver starts at 0x1b80.
                Assert.Equal( 0xc9, File.ReadAllBytes( datNames[ i ] )[ 0x1c1f ] );
            }

            // "z8" does not match the switch, so the rerun overwrites each image with the driver
            // byte left unchanged.
            output = Run( "z8" );

            Assert.DoesNotContain( "turboR", output );
            for( int i = 0; i < 3; ++i ) {
                byte[] drv = (byte[])resources.GetObject( "driver_" + datTypes[ i ] );
                Assert.Equal( drv[ 0x9f ], File.ReadAllBytes( datNames[ i ] )[ 0x1c1f ] );
            }
        }

        [Fact]
        public void WithoutTheRomItSaysSoAndWritesNothing()
        {
            Assert.Equal( "'BOSCONIA.ROM' is not found. " + Environment.NewLine, Run( "z80" ) );
            // The program must not create any file when the ROM is missing.
            Assert.Empty( Directory.GetFileSystemEntries( dir ) );
        }
    }
}
