/*
 * Holds a fixed list of accepted media file extensions and a smaller audio-only list. Both
 * properties return the same List instances as the fields, so a change made through FileTypes also
 * changes what CheckExtension accepts. CheckExtension consults only typesList; AudioTypes is just
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SmartConverterPro {
    public static class AllowedFiles {
        /// <summary>
        /// Entries are lower case with leading dots; some extensions appear more than once, which
        /// does not change the result of Contains.
        /// </summary>
        private static List<String> typesList = new List<String>() {
         ".avi", ".mp4", ".mkv", ".mts", ".m2ts", ".ts", ".m4v", ".mp3", ".m4a", ".mov", ".flv", ".mpa",
         ".wmv", ".wma", ".wav", ".3gp", ".mod", ".tod", ".ts4", ".ra", ".rmj",".f4v", ".divx", ".snd", ".vob", ".3g2", ".3gp",
         ".4xm",".iff",".iss",".mtv",".roq",".aac",".ac3",".adts",".aea",".aiff",".aifc",".aif",".alaw",".amr",".anm",".apc",".ape",".asf",
         ".asf_stream",".ass",".au",".avi",".avm2",".avs",".bethsoftvid",".bfi",".bink",".c93",".caf",".cavsvideo",
         ".cdg",".crc",".daud",".dirac",".dnxhd",".dsicin",".dts",".dv",".dvd",".dxa",".ea", ".ea_cdata",
         ".eac3",".f32be",".f32le",".f64be",".f64le",".ffm",".film_cpk",".filmstrip",".flac",".flic",".flv",
         ".framecrc",".gif",".gsm",".gxf",".h261",".h263",".h264",".idcin",".image2",".image2pipe",".ingenient",
         ".ipmovie",".ipod",".iv8",".lmlm4",".m4v",".mkv",".matroska",".mjpeg",".mlp",".mm",".mmf",".mov",".mov",".mp4",
         ".m4a",".3gp",".3g2",".mj2",".mp2",".mp3",".mp4",".mpc",".mpc8",".mpeg",".mpg",".mpeg1video",".mpeg2video",
         ".mpegts",".mpegtsraw",".mpegvideo",".mpjpeg",".msnwctcp",".mulaw",".mvi",".mxf",".mxf_d10",".nc",
         ".nsv",".null",".nut",".nuv",".ogg",".oma", ".psp", ".psxstr",".pva",".qcp",".r3d",".rawvideo",".rcv",
         ".rl2",".rm",".rmvb",".rpl",".rtp",".rtsp",".s16be",".s16le",".s24be",".s24le",".s32be",".s32le",".s8",
         ".sdp",".shn",".siff",".smk",".sol",".sox",".spdif",".svcd",".swf",".thp",".tiertexseq",".tmv",".truehd",".tta",
         ".txd",".u16be",".u16le",".u24be",".u24le",".u32be",".u32le",".u8",".vc1",".vc1test",".vcd",".vmd",".vob",".voc",
         ".vqf",".w64",".wav",".wc3movie",".webm",".wsaud",".wsvqa",".wv",".xa",".xvid",".yop"
     };

        /// <summary>
        /// Every entry here also appears in typesList, so CheckExtension accepts each audio
        /// extension as well.
        /// </summary>
        private static List<String> audioList = new List<String>() {
         ".mp3",".mp2",".m4a",".mpa",".wma",".wav",".3gp",".ra",".aac",".aif", ".aiff", ".ac3",
         ".aifc",".alaw",".adts",".aea",".ape",".caf",".dts",".flac", ".ogg",".oma"
     };

        public static List<String> FileTypes {
            get { return typesList; }
        }

        public static List<String> AudioTypes {
            get { return audioList; }
        }

        /// <summary>
        /// Expects the extension with its dot: ".MP4" becomes ".mp4" and matches, while "mp4"
        /// without the dot returns false. Null or empty returns false before any lowercasing.
        /// </summary>
        public static bool CheckExtension(string ext) {

            if (String.IsNullOrEmpty(ext))
                return false;

            // The input is lowercased with the invariant culture to match the stored entries.
            return typesList.Contains(ext.ToLowerInvariant());
        }
    }
}
