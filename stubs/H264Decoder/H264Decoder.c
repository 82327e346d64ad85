/*
 * Stand-in for H264Decoder.dll, the native H.264 decoder that the camera hands out
 * (Selnevel.Common.Tools.H264DecDownloader). That library can't be had here: this one exports
 * the entry points H264DecControl declares (002 src/Tool/Mov/H264DecControl.cs) and decodes
 * with libavcodec, converting each picture to BGR24 with libswscale.
 * Built as libH264Decoder.so by tests/Tests.csproj (see README).
 */
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <libavcodec/avcodec.h>
#include <libswscale/swscale.h>

/* Mirrors DecodedImageInfo (002 src/Tool/Mov/DecodedImageInfo.cs). */
typedef struct
{
    unsigned char *imageBuffer;
    int imageSize;
    int width;
    int height;
    int decodeTime;
} DecodedImageInfo;

typedef struct
{
    AVCodecContext *context;
    AVPacket *packet;
    AVFrame *frame;
    struct SwsContext *scaler;
    unsigned char *picture;
    int pictureSize;
    int isDraining;
} Decoder;

static const unsigned char START_CODE[4] = { 0, 0, 0, 1 };

/* Version of the decoder interface; LoadDecLib calls it to see the library is there. */
int H264DecGetVersion(void)
{
    return 1;
}

/* Creates a decoder for the stream whose SPS and PPS (NAL units without start code) are given. */
void *H264DecCreate(const unsigned char *sps, int spsSize, const unsigned char *pps, int ppsSize)
{
    const AVCodec *codec = avcodec_find_decoder(AV_CODEC_ID_H264);
    Decoder *decoder;
    int extraSize = 4 + spsSize + 4 + ppsSize;

    if (codec == NULL || sps == NULL || pps == NULL || spsSize <= 0 || ppsSize <= 0)
    {
        return NULL;
    }
    decoder = calloc(1, sizeof(Decoder));
    decoder->context = avcodec_alloc_context3(codec);
    decoder->packet = av_packet_alloc();
    decoder->frame = av_frame_alloc();
    /* One thread: each access unit gives its picture at once (no frame-thread delay). */
    decoder->context->thread_count = 1;
    decoder->context->extradata = av_mallocz(extraSize + AV_INPUT_BUFFER_PADDING_SIZE);
    decoder->context->extradata_size = extraSize;
    memcpy(decoder->context->extradata, START_CODE, 4);
    memcpy(decoder->context->extradata + 4, sps, spsSize);
    memcpy(decoder->context->extradata + 4 + spsSize, START_CODE, 4);
    memcpy(decoder->context->extradata + 8 + spsSize, pps, ppsSize);
    if (avcodec_open2(decoder->context, codec, NULL) < 0)
    {
        avcodec_free_context(&decoder->context);
        av_packet_free(&decoder->packet);
        av_frame_free(&decoder->frame);
        free(decoder);
        return NULL;
    }
    return decoder;
}

/*
 * Decodes one access unit (Annex-B, start-code prefixed); a size of 0 takes out a picture the
 * decoder still holds. Returns 1 with the picture in info (BGR24, valid until the next call),
 * 0 when no picture came out, -1 on error.
 */
int H264DecDecode(void *handle, const unsigned char *data, int size, DecodedImageInfo *info)
{
    Decoder *decoder = handle;
    struct timespec start, end;
    int result;

    if (decoder == NULL || info == NULL)
    {
        return -1;
    }
    clock_gettime(CLOCK_MONOTONIC, &start);
    if (size > 0)
    {
        if (av_new_packet(decoder->packet, size) < 0)
        {
            return -1;
        }
        memcpy(decoder->packet->data, data, size);
        result = avcodec_send_packet(decoder->context, decoder->packet);
        av_packet_unref(decoder->packet);
        if (result < 0 && result != AVERROR(EAGAIN))
        {
            return -1;
        }
    }
    else if (!decoder->isDraining)
    {
        avcodec_send_packet(decoder->context, NULL);
        decoder->isDraining = 1;
    }

    result = avcodec_receive_frame(decoder->context, decoder->frame);
    if (result == AVERROR(EAGAIN) || result == AVERROR_EOF)
    {
        return 0;
    }
    if (result < 0)
    {
        return -1;
    }

    int width = decoder->frame->width;
    int height = decoder->frame->height;
    int stride = width * 3;
    if (decoder->pictureSize != stride * height)
    {
        free(decoder->picture);
        decoder->pictureSize = stride * height;
        decoder->picture = malloc(decoder->pictureSize);
    }
    decoder->scaler = sws_getCachedContext(decoder->scaler, width, height, decoder->frame->format,
                                           width, height, AV_PIX_FMT_BGR24, SWS_BILINEAR, NULL, NULL, NULL);
    unsigned char *planes[4] = { decoder->picture, NULL, NULL, NULL };
    int strides[4] = { stride, 0, 0, 0 };
    sws_scale(decoder->scaler, (const unsigned char *const *)decoder->frame->data, decoder->frame->linesize,
              0, height, planes, strides);
    av_frame_unref(decoder->frame);

    clock_gettime(CLOCK_MONOTONIC, &end);
    info->imageBuffer = decoder->picture;
    info->imageSize = decoder->pictureSize;
    info->width = width;
    info->height = height;
    info->decodeTime = (int)((end.tv_sec - start.tv_sec) * 1000 + (end.tv_nsec - start.tv_nsec) / 1000000);
    return 1;
}

/* Frees a decoder made by H264DecCreate. */
void H264DecFree(void *handle)
{
    Decoder *decoder = handle;

    if (decoder == NULL)
    {
        return;
    }
    sws_freeContext(decoder->scaler);
    avcodec_free_context(&decoder->context);
    av_packet_free(&decoder->packet);
    av_frame_free(&decoder->frame);
    free(decoder->picture);
    free(decoder);
}
