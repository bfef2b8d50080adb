// Publishes a generated video to an OpenVidu session for four seconds.
// Usage: OpenViduPublish.exe <server uri> <socket uri> <secret> <session> [i420a]
using System;
using System.Threading;
using Microsoft.MixedReality.WebRTC;
using OpenVidu;

static class Program
{
    const uint Width = 320, Height = 240;
    static readonly byte[] argb = new byte[Width * Height * 4];
    /// <summary>
    /// The frame's four planes use the first 192000 bytes for 320 by 240: luma 76800, U and V 19200
    /// each, and alpha 76800.
    /// </summary>
    static readonly byte[] i420a = new byte[Width * Height * 5 / 2 + Width * Height];
    /// <summary>
    /// Both fill methods increment this counter with Interlocked; Main reads it after the sleep.
    /// </summary>
    static int frames;

    static void Main(string[] args)
    {
        OpenViduClient client = new OpenViduClient(args[0], args[1], args[2], args[3]);
        // Wait blocks until ConnectAsync finishes, and a failure there surfaces as an
        // AggregateException.
        client.ConnectAsync().Wait();
        if (args.Length > 4 && args[4] == "i420a")
        {
            client.AddVideoTrackSourceCallbackI420A(FillI420A);
        }
        else
        {
            client.AddVideoTrackSourceCallbackArgb32(FillArgb32);
        }
        Thread.Sleep(4000);
        Console.WriteLine($"Peer connected: {client.PeerConnected}, {frames} frames filled");
        client.Disconnect();
        Console.WriteLine($"Disconnected, peer connected: {client.PeerConnected}");
    }

    /// <summary>A grey level that rises with each frame.</summary>
    static unsafe void FillArgb32(in FrameRequest request)
    {
        // The cast keeps only the low byte, so the grey level wraps: frame 256 gives 0 and frame
        // 257 gives 1.
        byte level = (byte)Interlocked.Increment(ref frames);
        for (int i = 0; i < argb.Length; i += 4)
        {
            // The three colour bytes of each pixel get the same level, so their order makes no
            // difference; the fourth byte is alpha, fully opaque.
            argb[i] = argb[i + 1] = argb[i + 2] = level;
            argb[i + 3] = 255;
        }
        // The pointer is valid only inside the fixed block, which encloses the CompleteRequest
        // call.
        fixed (byte* data = argb)
        {
            request.CompleteRequest(new Argb32VideoFrame { width = Width, height = Height, stride = (int)Width * 4, data = (IntPtr)data });
        }
    }

    static unsafe void FillI420A(in FrameRequest request)
    {
        byte level = (byte)Interlocked.Increment(ref frames);
        uint lumaSize = Width * Height, chromaSize = lumaSize / 4;
        for (int i = 0; i < i420a.Length; i++)
        {
            // Luma gets the grey level, U and V get 128 (no colour), and every byte past the
            // chroma planes gets 255, which makes alpha fully opaque.
            i420a[i] = i < lumaSize ? level : i < lumaSize + 2 * chromaSize ? (byte)128 : (byte)255;
        }
        fixed (byte* data = i420a)
        {
            // Y and A rows are 320 bytes wide, while U and V rows are 160, since chroma is halved
            // in both directions.
            request.CompleteRequest(new I420AVideoFrame
            {
                width = Width, height = Height,
                dataY = (IntPtr)data, strideY = (int)Width,
                dataU = (IntPtr)(data + lumaSize), strideU = (int)Width / 2,
                dataV = (IntPtr)(data + lumaSize + chromaSize), strideV = (int)Width / 2,
                dataA = (IntPtr)(data + lumaSize + 2 * chromaSize), strideA = (int)Width
            });
        }
    }
}
