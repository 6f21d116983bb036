/*
 * Patches a loaded copy of BOSCONIA.ROM, then writes one image per sound variant in datTypes, and
 * finally copies an embedded loader to BOSCONDS.BIN. Each image holds the patched ROM's first
 * 0x1B80 bytes, a variant driver, the ROM's 0x4000–0x7FFF block and variant sound data. The
 * patches are made once before the loop, so all three images share them.
 */
using System;
using System.IO;

namespace AddMusicMsxBos
{
    class Program
    {
        static void Main(string[] args)
        {
            bool isMsx2plus = true;
            if( args.Length >= 1 && args[ 0 ].ToLower() == "z80" )
            {
                isMsx2plus = false;
            }

            string romName = "BOSCONIA.ROM";
            string[] datNames = { "BOSCONFM.ROM", "BOSCONSC.ROM", "BOSCONDS.DAT" };
            string[] datTypes = { "fm", "scc", "dsk" };
            // Each image totals 0x80000 - datSizes[i] bytes: fm 524288, scc 393216, dsk 229376.
            int[] datSizes = { 0, 131072, 131072 * 2 + 32768 };
            if(System.IO.File.Exists(romName) == false){
                Console.WriteLine( "'BOSCONIA.ROM' is not found. " );
                return;
            }


            BinaryReader brom = new BinaryReader(new FileStream(romName, FileMode.Open));
            // The ROM must hold at least 0x8000 bytes, since the loop copies up to offset 0x7FFF;
            // a shorter file makes Write throw.
            byte [] originalRom = brom.ReadBytes((int)brom.BaseStream.Length);
            brom.Close();

            // dir stack, bottom addr
            originalRom[0x37] = 0x80;
            originalRom[0x38] = 0x5b;

            // sample rom table size
            originalRom[0x3aa] = 0xb4;
            originalRom[0x3ab] = 0x5b;

            // sample data size
            originalRom[0x3c7] = 0xb4;
            originalRom[0x3c8] = 0x5b;

            // music data size
            originalRom[0x717] = 0xb8;
            originalRom[0x718] = 0x5b;
            originalRom[0x71a] = 0x12;

            // action when lost focus
            originalRom[0x1afe] = 0xc3;
            originalRom[0x1aff] = 0xb0;

            for( int i = 0; i < 3; ++i ) {
                Console.WriteLine( romName + " -> " + datNames[ i ] + (isMsx2plus ? "" : " (No optimized for turboR)"));
                BinaryWriter bdat = new BinaryWriter( new FileStream( datNames[ i ], FileMode.Create ) );
                bdat.Write( originalRom, 0, 0x1b80 );

                byte[] drv = (byte[])MakeMusicBosconianMsx.Properties.Resources.ResourceManager.GetObject( "driver_" + datTypes[ i ] );
                byte[] snd = (byte[])MakeMusicBosconianMsx.Properties.Resources.ResourceManager.GetObject( "snddat_" + datTypes[ i ] );
                // Only the "z80" argument (any letter case) turns this patch on.
                if( !isMsx2plus )
                {
                    drv[ 0x9f ] = 0xc9; // ret
                }

                bdat.Write( drv, 0, drv.Length );
                // Pads the driver so the ROM block starts at offset 0x4000 (0x1B80 + 0x2480); a
                // driver over 0x2480 bytes gives a negative length and the allocation throws.
                bdat.Write( new byte[ 0x2480 - drv.Length ] );
                bdat.Write( originalRom, 0x4000, 0x4000 );

                bdat.Write( snd, 0, snd.Length );
                // Zero fill of 0x80000 - datSizes[i] - 0x8000 - snd.Length bytes; sound data too
                // large for its variant also throws here.
                bdat.Write( new byte[ 0x80000 - datSizes[ i ] - 0x4000 - snd.Length - 0x4000 ] );

                bdat.Close(); 
            }

            byte[] loader = MakeMusicBosconianMsx.Properties.Resources.BOSCONDS_loader;
            BinaryWriter bp0 = new BinaryWriter( new FileStream( "BOSCONDS.BIN", FileMode.Create ) );
            bp0.Write( loader, 0, loader.Length );
            bp0.Close();
        }
    }
}
