/* Stand-in for PrivarenDSP (the game's native audio library): the ring buffer of NativeRingBuffer.
 * Only the read and write positions live here; the samples are the pinned managed array passed to
 * RingBufferInit, and the regions handed out are offsets into it. Regions stop at the wrap point. */
#include "PrivarenDSP.h"

#include <stdlib.h>
#include <string.h>

struct DspRingBuffer {
    int capacity;
    float *data;       /* NULL once the managed side destroyed the buffer */
    int readIndex;
    int writeIndex;
    int filled;
    int references;    /* the managed wrapper plus each engine consumer/producer holding it */
};

void dsp_ring_retain(DspRingBuffer *ring)
{
    dsp_lock();
    ring->references++;
    dsp_unlock();
}

void dsp_ring_release(DspRingBuffer *ring)
{
    dsp_lock();
    int left = --ring->references;
    dsp_unlock();
    if (left == 0)
        free(ring);
}

DSP_EXPORT size_t RingBufferInit(int32_t capacity, float *data)
{
    if (capacity <= 0 || !data)
        return 0;
    DspRingBuffer *ring = calloc(1, sizeof *ring);
    ring->capacity = capacity;
    ring->data = data;
    ring->references = 1;
    return (size_t)ring;
}

DSP_EXPORT void RingBufferDestroy(size_t handle)
{
    DspRingBuffer *ring = (DspRingBuffer *)handle;
    if (!ring)
        return;
    dsp_lock();
    ring->data = NULL; /* the managed array is unpinned after this call */
    dsp_unlock();
    dsp_ring_release(ring);
}

DSP_EXPORT int32_t RingBufferReadCapacity(size_t handle)
{
    DspRingBuffer *ring = (DspRingBuffer *)handle;
    dsp_lock();
    int result = ring->filled;
    dsp_unlock();
    return result;
}

DSP_EXPORT int32_t RingBufferWriteCapacity(size_t handle)
{
    DspRingBuffer *ring = (DspRingBuffer *)handle;
    dsp_lock();
    int result = ring->capacity - ring->filled;
    dsp_unlock();
    return result;
}

static int min_int(int a, int b) { return a < b ? a : b; }

DSP_EXPORT void RingBufferGetReadRegion(size_t handle, int32_t maxCount, int32_t *offset, int32_t *count)
{
    DspRingBuffer *ring = (DspRingBuffer *)handle;
    dsp_lock();
    *offset = ring->readIndex;
    *count = min_int(min_int(maxCount, ring->filled), ring->capacity - ring->readIndex);
    if (*count < 0)
        *count = 0;
    dsp_unlock();
}

DSP_EXPORT void RingBufferCommitRead(size_t handle, int32_t count)
{
    DspRingBuffer *ring = (DspRingBuffer *)handle;
    dsp_lock();
    count = min_int(count, ring->filled);
    if (count > 0) {
        ring->readIndex = (ring->readIndex + count) % ring->capacity;
        ring->filled -= count;
    }
    dsp_unlock();
}

DSP_EXPORT void RingBufferGetWriteRegion(size_t handle, int32_t maxCount, int32_t *offset, int32_t *count)
{
    DspRingBuffer *ring = (DspRingBuffer *)handle;
    dsp_lock();
    *offset = ring->writeIndex;
    *count = min_int(min_int(maxCount, ring->capacity - ring->filled), ring->capacity - ring->writeIndex);
    if (*count < 0)
        *count = 0;
    dsp_unlock();
}

DSP_EXPORT void RingBufferCommitWrite(size_t handle, int32_t count)
{
    DspRingBuffer *ring = (DspRingBuffer *)handle;
    dsp_lock();
    count = min_int(count, ring->capacity - ring->filled);
    if (count > 0) {
        ring->writeIndex = (ring->writeIndex + count) % ring->capacity;
        ring->filled += count;
    }
    dsp_unlock();
}

/* Engine side: appends count samples, or zeros when samples is NULL (as far as there is room); returns
 * how many were written. */
int dsp_ring_write(DspRingBuffer *ring, const float *samples, int count)
{
    int written = 0;
    dsp_lock();
    if (ring->data) {
        count = min_int(count, ring->capacity - ring->filled);
        while (written < count) {
            int chunk = min_int(count - written, ring->capacity - ring->writeIndex);
            if (samples)
                memcpy(ring->data + ring->writeIndex, samples + written, chunk * sizeof(float));
            else
                memset(ring->data + ring->writeIndex, 0, chunk * sizeof(float));
            ring->writeIndex = (ring->writeIndex + chunk) % ring->capacity;
            ring->filled += chunk;
            written += chunk;
        }
    }
    dsp_unlock();
    return written;
}

/* Engine side: drops up to count samples, as the output device plays them. */
int dsp_ring_discard(DspRingBuffer *ring, int count)
{
    int dropped = 0;
    dsp_lock();
    if (ring->data) {
        dropped = min_int(count, ring->filled);
        ring->readIndex = (ring->readIndex + dropped) % ring->capacity;
        ring->filled -= dropped;
    }
    dsp_unlock();
    return dropped;
}
