/*
 * Parses MP4-style box data held in memory to get the first track's timing, size, parameter sets
 * and frames for H.264 and HEVC video. AnalyzeMoov must be called first. It finds the moov box,
 * has the track and free box analysis fill a FileData, and on success keeps its own copy of the
 * buffer in h264Data. The properties and Get methods all read that shared h264Data and return 0,
 * MinValue or false while it is null. AnalyzeMoof and IsMdat look only at the buffer passed to
 * them and leave the stored state as it is.
 */
using System;
using System.Text;

namespace Selnevel.Common.Tools
{
    public class H264DataExtractor : H264DataExtractorBase
    {
        #region Private Field
        /// <summary>
        /// Holds the result of the last successful AnalyzeMoov, including a private copy of the
        /// analysed buffer; it is null before that call, after a failed call, and after Dispose.
        /// </summary>
        private FileData h264Data;
        #endregion Private Field
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="H264DataExtractor" /> class.
        /// </summary>
        public H264DataExtractor()
        {
        }
        #endregion Constructor
        #region Public Methed
        /// <summary>
        /// Analyzes the moov.
        /// </summary>
        /// <param name="dataBuffer">The data buffer.</param>
        /// <returns></returns>
        public bool AnalyzeMoov(byte[] dataBuffer)
        {
            if (dataBuffer == null)
            {
                return false;
            }
            // A new result replaces any earlier one, so a failed call leaves the extractor without
            // data even if an earlier call succeeded.
            h264Data = new FileData();
            bool isSuccess = false;
            try
            {
                long position = 0;
                // A negative Seek result means the box type was not found, and the call then
                // fails; otherwise the reported position is where the track and free box analysis
                // starts.
                if ((position = Seek(dataBuffer, 0, "moov")) >= 0)
                {
                    // The free box is examined only after the track boxes parsed, and its result
                    // does not change isSuccess.
                    if (isSuccess = AnalyzeTRAKAtom(dataBuffer, position, ref h264Data))
                    {
                        AnalyzeFREEAtom(dataBuffer, position, ref h264Data);
                    }
                }
            }
            catch { }
            finally
            {
                // This block also runs after an exception that the empty catch swallowed. An
                // exception during track parsing leaves isSuccess false. One thrown in the free
                // box step still counts as success.
                if (isSuccess)
                {
                    // GetVideoFrame reads sample bytes from this copy by offset, so later changes
                    // the caller makes to dataBuffer do not reach the stored data.
                    h264Data.Data = new byte[dataBuffer.Length];
                    dataBuffer.CopyTo(h264Data.Data, 0);
                }
                else
                {
                    if (h264Data != null)
                    {
                        h264Data.Dispose();
                        h264Data = null;
                    }
                }
            }
            // True exactly when the analysis succeeded, because failure sets h264Data to null.
            return h264Data != null;
        }
        /// <summary>
        /// Analyzes the moof.
        /// </summary>
        /// <param name="dataBuffer">The data buffer.</param>
        /// <param name="sampleCount">The sample count.</param>
        /// <returns></returns>
        public bool AnalyzeMoof(byte[] dataBuffer, ref uint sampleCount)
        {
            // Reset first so every false return leaves the count at 0.
            sampleCount = 0;
            if (dataBuffer == null)
            {
                return false;
            }
            long position = 0;
            byte[] length = new byte[4];
            if ((position = Seek(dataBuffer, 0, "moof")) < 0)
            {
                return false;
            }
            // The first four bytes are the box size in big-endian order; they are reversed for
            // BitConverter, e.g. bytes 00 00 01 00 give 256 on a little-endian machine.
            Array.Copy(dataBuffer, 0, length, 0, length.Length);
            Array.Reverse(length);
            // The buffer must be exactly one box long, so a truncated or padded moof buffer is
            // rejected.
            if (dataBuffer.Length != BitConverter.ToInt32(length, 0))
            {
                return false;
            }
            // Each search starts at the previous match, so traf must come after moof and trun
            // after traf.
            if ((position = Seek(dataBuffer, position, "traf")) < 0)
            {
                return false;
            }
            if ((position = Seek(dataBuffer, position, "trun")) < 0)
            {
                return false;
            }

            // The four bytes at position + 4 are read as the big-endian sample count; this check
            // keeps that read inside the buffer.
            if (position + 4 + length.Length > dataBuffer.Length)
            {
                return false;
            }
            Array.Copy(dataBuffer, position + 4, length, 0, length.Length);
            Array.Reverse(length);
            // The count is only handed back through sampleCount, and nothing is stored on the
            // instance.
            sampleCount = BitConverter.ToUInt32(length, 0);
            return true;

        }
        /// <summary>
        /// Determines whether [is mdat] [the specified data buffer].
        /// </summary>
        /// <param name="dataBuffer">The data buffer.</param>
        /// <returns>
        ///   <c>true</c> if [is mdat] [the specified data buffer]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsMdat(byte[] dataBuffer)
        {
            // Only checks that the text mdat occurs somewhere in the buffer; nothing is parsed or
            // stored.
            return dataBuffer != null && !(Seek(dataBuffer, 0, "mdat") < 0);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public override void Dispose()
        {
            // After release, every property and Get method answers as if nothing had been
            // analysed.
            if (h264Data != null)
            {
                h264Data.Dispose();
                h264Data = null;
            }
        }
        #endregion Public Methed
        #region Public Methed
        /// <summary>
        /// Gets the video time scale.
        /// </summary>
        /// <value>
        /// The video time scale.
        /// </value>
        public uint VideoTimeScale
        {
            get
            {
                if (h264Data != null)
                {
                    // The properties all read the first track only and return 0 or MinValue until
                    // AnalyzeMoov has succeeded.
                    return h264Data.Tracks[0].TimeScale;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the video duration.
        /// </summary>
        /// <value>
        /// The video duration.
        /// </value>
        public uint VideoDuration
        {
            get
            {
                if (h264Data != null)
                {
                    return h264Data.Tracks[0].Duration;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the video start time.
        /// </summary>
        /// <value>
        /// The video start time.
        /// </value>
        public DateTime VideoStartTime
        {
            get
            {
                if (h264Data != null)
                {
                    DateTime dateTime = h264Data.Tracks[0].CreationTime;
                    // int.MinValue marks that no millisecond part is known, so the track's
                    // creation time is used unchanged.
                    if (h264Data.CreationMilliSecondSection != int.MinValue)
                    {
                        dateTime = dateTime.AddMilliseconds(h264Data.CreationMilliSecondSection);
                    }
                    return dateTime;
                }
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets the video end time.
        /// </summary>
        /// <value>
        /// The video end time.
        /// </value>
        public DateTime VideoEndTime
        {
            get
            {
                if (h264Data != null)
                {
                    Track track = h264Data.Tracks[0];
                    // Duration is in time-scale units, e.g. 900000 units at a time scale of 90000
                    // put the end 10 seconds after VideoStartTime.
                    return VideoStartTime.AddSeconds(track.Duration / (double)track.TimeScale);
                }
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets the total video block count.
        /// </summary>
        /// <value>
        /// The total video block count.
        /// </value>
        public uint TotalVideoBlockCount
        {
            get
            {
                if (h264Data != null)
                {
                    // The block count is the track's number of key frames, not its number of
                    // samples.
                    return h264Data.Tracks[0].KeyFrameCount;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the total video frame count.
        /// </summary>
        /// <value>
        /// The total video frame count.
        /// </value>
        public uint TotalVideoFrameCount
        {
            get
            {
                if (h264Data != null)
                {
                    return h264Data.Tracks[0].SampleCount;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the SPSPPS.
        /// </summary>
        /// <param name="sps">The sps.</param>
        /// <param name="pps">The PPS.</param>
        /// <returns></returns>
        public bool GetSPSPPS(out byte[] sps, out byte[] pps)
        {
            sps = null;
            pps = null;
            // An analysed file with at least one codec information entry on the first track is
            // required, and only the first entry is searched.
            if (h264Data == null || h264Data.Data == null || h264Data.Tracks == null || h264Data.Tracks.Length == 0 ||
                h264Data.Tracks[0] == null || h264Data.Tracks[0].CodecInformations.Count <= 0)
            {
                return false;
            }
            byte[] codecInformations = h264Data.Tracks[0].CodecInformations[0];
            // The bound position + 7 keeps the four type bytes at position + 4 inside the array,
            // and the scan moves one byte at a time until the avcC type appears.
            for (uint position = 0; position + 7 < codecInformations.Length; position++)
            {
                byte[] boxTypeBytes = new byte[4];
                Array.Copy(codecInformations, position + 4, boxTypeBytes, 0, boxTypeBytes.Length);
                string boxType = Encoding.ASCII.GetString(boxTypeBytes);
                if (boxType == "avcC")
                {
                    // The inner loop continues with the same position and looks at each byte for
                    // an H.264 parameter set header.
                    for (; position < codecInformations.Length; position++)
                    {
                        if (position - 2 >= 0)
                        {
                            // 0x67 is the H.264 NAL header of a sequence parameter set (type 7,
                            // nal_ref_idc 3). The two bytes before it are its big-endian 16-bit
                            // length, e.g. 00 0A gives 10 bytes.
                            if (codecInformations[position] == 0x67)
                            {
                                sps = new byte[BitConverter.ToUInt16(new byte[] { codecInformations[position - 1], codecInformations[position - 2] }, 0)];
                                // A length that runs past the end of the data fails the whole call
                                // rather than trying another match.
                                if (position + sps.Length <= codecInformations.Length)
                                {
                                    Array.Copy(codecInformations, position, sps, 0, sps.Length);
                                    // Skips over the copied set so bytes inside it are not taken
                                    // for headers. The loop increment covers the last byte, and
                                    // Max keeps a zero length from going negative.
                                    position += (uint)Math.Max(sps.Length - 1, 0);
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else if (codecInformations[position] == 0x68)
                            {
                                // 0x68 is the H.264 picture parameter set header (type 8), and its
                                // length and bounds are handled as for the sequence set.
                                pps = new byte[BitConverter.ToUInt16(new byte[] { codecInformations[position - 1], codecInformations[position - 2] }, 0)];
                                if (position + pps.Length <= codecInformations.Length)
                                {
                                    Array.Copy(codecInformations, position, pps, 0, pps.Length);
                                    position += (uint)Math.Max(pps.Length - 1, 0);
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            // The method returns as soon as both sets have been found; later sets
                            // are ignored. An empty set, read where a box size ends in a header
                            // byte, does not count.
                            if (sps != null && sps.Length > 0 && pps != null && pps.Length > 0)
                            {
                                return true;
                            }
                        }
                    }
                    // Only the first avcC match is searched; if either set is missing there, the
                    // method returns false.
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the SPSPPS other format.
        /// </summary>
        /// <param name="sps">The sps.</param>
        /// <param name="pps">The PPS.</param>
        /// <returns></returns>
        public bool GetSPSPPSOtherFormat(out byte[] sps, out byte[] pps)
        {
            sps = null;
            pps = null;
            if (h264Data == null || h264Data.Data == null || h264Data.Tracks == null || h264Data.Tracks.Length == 0 ||
                h264Data.Tracks[0] == null || h264Data.Tracks[0].CodecInformations.Count <= 0)
            {
                return false;
            }
            byte[] codecInformations = h264Data.Tracks[0].CodecInformations[0];
            // The scan matches GetSPSPPS and differs only in the header bytes it looks for.
            for (uint position = 0; position + 7 < codecInformations.Length; position++)
            {
                byte[] boxTypeBytes = new byte[4];
                Array.Copy(codecInformations, position + 4, boxTypeBytes, 0, boxTypeBytes.Length);
                string boxType = Encoding.ASCII.GetString(boxTypeBytes);
                if (boxType == "avcC")
                {
                    for (; position < codecInformations.Length; position++)
                    {
                        if (position - 2 >= 0)
                        {
                            // 0x27 and 0x28 carry the same NAL types 7 and 8 as in GetSPSPPS, but
                            // with nal_ref_idc 1 instead of 3.
                            if (codecInformations[position] == 0x27)
                            {
                                sps = new byte[BitConverter.ToUInt16(new byte[] { codecInformations[position - 1], codecInformations[position - 2] }, 0)];
                                if (position + sps.Length <= codecInformations.Length)
                                {
                                    Array.Copy(codecInformations, position, sps, 0, sps.Length);
                                    position += (uint)Math.Max(sps.Length - 1, 0);
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else if (codecInformations[position] == 0x28)
                            {
                                pps = new byte[BitConverter.ToUInt16(new byte[] { codecInformations[position - 1], codecInformations[position - 2] }, 0)];
                                if (position + pps.Length <= codecInformations.Length)
                                {
                                    Array.Copy(codecInformations, position, pps, 0, pps.Length);
                                    position += (uint)Math.Max(pps.Length - 1, 0);
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            // Returns as soon as both sets are found and non-empty, so later sets
                            // are ignored.
                            if (sps != null && sps.Length > 0 && pps != null && pps.Length > 0)
                            {
                                return true;
                            }
                        }
                    }
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the VPSSPSPPS.
        /// </summary>
        /// <param name="vps">The VPS.</param>
        /// <param name="sps">The sps.</param>
        /// <param name="pps">The PPS.</param>
        /// <returns></returns>
        public bool GetVPSSPSPPS(out byte[] vps, out byte[] sps, out byte[] pps)//Hevc VPS:32
        {
            vps = null;
            sps = null;
            pps = null;
            if (h264Data == null || h264Data.Data == null || h264Data.Tracks == null || h264Data.Tracks.Length == 0 ||
                h264Data.Tracks[0] == null || h264Data.Tracks[0].CodecInformations.Count <= 0)
            {
                return false;
            }
            byte[] codecInformations = h264Data.Tracks[0].CodecInformations[0];
            for (uint position = 0; position + 7 < codecInformations.Length; position++)
            {
                byte[] boxTypeBytes = new byte[4];
                Array.Copy(codecInformations, position + 4, boxTypeBytes, 0, boxTypeBytes.Length);
                string boxType = Encoding.ASCII.GetString(boxTypeBytes);
                // HEVC configuration is found by the hvcC box type instead of avcC.
                if (boxType == "hvcC")
                {
                    for (; position < codecInformations.Length; position++)
                    {
                        if (position - 2 >= 0)
                        {
                            // The HEVC NAL type is in bits 1 to 6 of the first header byte, so
                            // 0x40, 0x42 and 0x44 are types 32, 33 and 34: video, sequence and
                            // picture parameter sets.
                            if (codecInformations[position] == 0x40)
                            {
                                vps = new byte[BitConverter.ToUInt16(new byte[] { codecInformations[position - 1], codecInformations[position - 2] }, 0)];
                                if (position + vps.Length <= codecInformations.Length)
                                {
                                    Array.Copy(codecInformations, position, vps, 0, vps.Length);
                                    position += (uint)Math.Max(vps.Length - 1, 0);
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else if (codecInformations[position] == 0x42)
                            {
                                sps = new byte[BitConverter.ToUInt16(new byte[] { codecInformations[position - 1], codecInformations[position - 2] }, 0)];
                                if (position + sps.Length <= codecInformations.Length)
                                {
                                    Array.Copy(codecInformations, position, sps, 0, sps.Length);
                                    position += (uint)Math.Max(sps.Length - 1, 0);
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else if (codecInformations[position] == 0x44)
                            {
                                pps = new byte[BitConverter.ToUInt16(new byte[] { codecInformations[position - 1], codecInformations[position - 2] }, 0)];
                                if (position + pps.Length <= codecInformations.Length)
                                {
                                    Array.Copy(codecInformations, position, pps, 0, pps.Length);
                                    position += (uint)Math.Max(pps.Length - 1, 0);
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            // All three sets must be found and non-empty before the call succeeds;
                            // otherwise the scan goes on to the end.
                            if (vps != null && vps.Length > 0 && sps != null && sps.Length > 0 && pps != null && pps.Length > 0)
                            {
                                return true;
                            }
                        }
                    }
                    // Only the first hvcC match is searched.
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the video frame.
        /// </summary>
        /// <param name="videoFrames">The video frames.</param>
        /// <returns></returns>
        public bool GetVideoFrame(out Frame[] videoFrames)
        {
            videoFrames = null;
            if (h264Data == null || h264Data.Data == null || h264Data.Tracks == null ||
                h264Data.Tracks.Length == 0 || h264Data.Tracks[0] == null || h264Data.Tracks[0].Samples == null)
            {
                return false;
            }
            Track track = h264Data.Tracks[0];
            Sample[] samples = track.Samples;
            DateTime time = VideoStartTime;
            // The sample table must have at least SampleCount entries, because exactly SampleCount
            // frames are built.
            if (samples.Length == 0 || samples.Length < track.SampleCount || samples[0] == null)
            {
                return false;
            }
            // A null sample leaves its slot in the result null and does not move the read offset
            // or the time.
            videoFrames = new Frame[track.SampleCount];
            long chunkOffsetExtend = 0;//For MDAT extend space
            // When the track's chunk offsets are not marked correct, frames are read one after
            // another from the position Seek reports for mdat, and each sample's chunk offset is
            // ignored. A negative Seek result is rejected by the bounds check below.
            if (!track.IsCorrectChunkOffset)
            {
                chunkOffsetExtend = Seek(h264Data.Data, 0, "mdat");
            }
            // With correct offsets, samples lie back to back within a chunk, and each new chunk
            // starts at its own offset.
            long chunkStart = samples[0].ChunkOffset;
            long chunkOffset = chunkStart;
            for (int i = 0; i < track.SampleCount; i++)
            {
                if (samples[i] != null)
                {
                    // A changed chunk offset starts a new chunk, e.g. samples of sizes 100 and 50
                    // in a chunk at 1000 are read from 1000 and 1100.
                    if (samples[i].ChunkOffset != chunkStart)
                    {
                        chunkStart = samples[i].ChunkOffset;
                        chunkOffset = chunkStart;
                    }
                    long sampleSize = samples[i].SampleSize;
                    long readOffset = track.IsCorrectChunkOffset ? chunkOffset : chunkOffsetExtend;
                    // Size and offset are checked before allocating and copying, so a bad table
                    // entry fails the call instead of throwing.
                    if (sampleSize < 0 || readOffset < 0 || sampleSize > h264Data.Data.Length - readOffset)
                    {
                        return false;
                    }
                    long descriptionIndex = samples[i].SampleDescriptionIndex;
                    // The description index must select an existing codec information entry, which
                    // is then cloned into the frame.
                    if (descriptionIndex < 0 || descriptionIndex >= track.CodecInformations.Count)
                    {
                        return false;
                    }
                    // The sample delta is converted from time-scale units to milliseconds, e.g.
                    // 3000 at a time scale of 90000 gives about 33.33 ms.
                    double duration = samples[i].Delta / (double)track.TimeScale * 1000;
                    // Each frame gets new arrays for its bytes and codec information instead of
                    // sharing arrays with h264Data.
                    videoFrames[i] = new Frame
                    {
                        Data = new byte[samples[i].SampleSize],
                        Time = time,
                        Duration = duration,
                        IsKeyFrame = samples[i].IsKeyFrame,
                        CodecInformation = (byte[])track.CodecInformations[samples[i].SampleDescriptionIndex].Clone(),
                    };
                    if (track.IsCorrectChunkOffset)
                    {
                        Array.Copy(h264Data.Data, chunkOffset, videoFrames[i].Data, 0, videoFrames[i].Data.Length);
                        chunkOffset += samples[i].SampleSize;
                    }
                    else
                    {
                        Array.Copy(h264Data.Data, chunkOffsetExtend, videoFrames[i].Data, 0, videoFrames[i].Data.Length);
                        chunkOffsetExtend += samples[i].SampleSize;
                        if (chunkOffsetExtend > h264Data.Data.Length)
                        {
                            return false;
                        }
                    }
                    // Frame times start at VideoStartTime and add each frame's duration, following
                    // the order of the sample table.
                    time = time.AddMilliseconds(duration);
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the height of the video size.
        /// </summary>
        /// <value>
        /// The height of the video size.
        /// </value>
        public double VideoSizeHeight
        {
            get
            {
                if (h264Data != null)
                {
                    // Both size properties read the first track's VideoSize and return 0 before a
                    // successful AnalyzeMoov.
                    return h264Data.Tracks[0].VideoSize.Height;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the width of the video size.
        /// </summary>
        /// <value>
        /// The width of the video size.
        /// </value>
        public double VideoSizeWidth
        {
            get
            {
                if (h264Data != null)
                {
                    return h264Data.Tracks[0].VideoSize.Width;
                }
                return 0;
            }
        }
        #endregion Public Methed
    }
}
