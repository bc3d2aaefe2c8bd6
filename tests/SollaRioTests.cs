/*
 * Checks sorted-key lookup and interpolation, reuse of pooled instances, timed camera movement and
 * a UDP text exchange. Each test builds its own objects with no shared fixture.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Discovery.Objects;
using Network;
using SollaRio;
using SollaRio.container;
using Xunit;

namespace Discovery.Tests
{
    public class SollaRioTests
    {
        [Fact]
        public void BinaryArrayFindsTheFloorAndInterpolates()
        {
            BinaryIntArray<Vector2> array = new BinaryIntArray<Vector2>();
            Assert.Equal(-1, array.GetFloorIndex(5));
            array.Add(30, new Vector2(3));
            array.Add(10, new Vector2(1));
            array.Add(20, new Vector2(2));
            // The keys were added out of order, but after Build they are looked up as 10, 20, 30.
            array.Build();

            // A key below the first entry still maps to index 0, and a key past the last entry
            // maps to the last index. Only the empty array gave -1.
            Assert.Equal(0, array.GetFloorIndex(5));
            Assert.Equal(1, array.GetFloorIndex(25));
            Assert.Equal(1, array.GetFloorIndex(20));
            Assert.Equal(2, array.GetFloorIndex(30));
            Assert.Equal(2, array.GetFloorIndex(99));
            Assert.Equal(new Vector2(1), array.Search(15));

            // Between 10 and 20, t = (15 - 10) / (20 - 10) = 0.5. Past the last key, both ends are
            // the last value and t is 1.
            array.GetInterpolatorsByKey(15, out Vector2 a, out Vector2 b, out float t);
            Assert.Equal((new Vector2(1), new Vector2(2), 0.5f), (a, b, t));
            array.GetInterpolatorsByKey(40, out a, out b, out t);
            Assert.Equal((new Vector2(3), new Vector2(3), 1f), (a, b, t));

            BinaryFloatArray<Vector2> floats = new BinaryFloatArray<Vector2>();
            floats.Add(1f, new Vector2(1));
            floats.Add(3f, new Vector2(3));
            floats.Build();
            // The same rule holds for float keys: (1.5 - 1) / (3 - 1) = 0.25.
            floats.GetInterpolatorsByKey(1.5f, out a, out b, out t);
            Assert.Equal((new Vector2(1), new Vector2(3), 0.25f), (a, b, t));
        }

        [Fact]
        public void PoolHandsOutResetInstancesAndDoublesWhenEmpty()
        {
            CachedInstanceManager<Particle> pool = new CachedInstanceManager<Particle>(2);
            Particle first = pool.Get();
            Assert.True(first.Active);
            first.Init(Particle.ParticleType.Fizzle, Vector3.One, Vector3.One, 3, 1);
            pool.Free(first);
            Assert.False(first.Active);

            // The never-used instance is handed out first, so the freed particle comes back on the
            // second Get, with Life reset to 0.
            pool.Get();
            Particle again = pool.Get();
            Assert.Same(first, again);
            Assert.Equal(0, again.Life);

            // Both instances are in use, so this Get doubles the array from 2 to 4. With three
            // taken, one is left free.
            pool.Get();
            Assert.Equal(4, pool.InstanceArray.Length);
            Assert.Equal(1, pool.ReallocationCount);
            Assert.Equal(1, pool.FreeInstances);
        }

        [Fact]
        public void CameraPathPassesItsEntriesAndLoops()
        {
            CameraPath path = new CameraPath();
            path.AddEntry(new Vector3(0, 0, 0), new Vector3(0, 1, 0), 0);
            path.AddEntry(new Vector3(10, 0, 0), new Vector3(0, 2, 0), 1);
            path.AddEntry(new Vector3(10, 10, 0), new Vector3(0, 3, 0), 2);
            path.Compile();

            // Entries sit at times 0, 1 and 2, so steps of 1 land exactly on the second and third
            // entries.
            path.Update(1);
            Assert.Equal(new Vector3(10, 0, 0), path.Position);
            Assert.Equal(new Vector3(0, 2, 0), path.Rotation);
            path.Update(1);
            Assert.Equal(new Vector3(10, 10, 0), path.Position);

            path.MSec = 0.5f;
            path.Update(0);
            Vector3 between = path.Position;
            Assert.InRange(between.X, 0.1f, 9.9f);
            Assert.InRange(path.Rotation.Y, 1.1f, 1.9f);

            // Advancing 2 from 0.5 reaches 2.5. The position must match the one at 0.5, so the
            // path repeats with a period of 2.
            path.Update(2);
            Assert.Equal(between, path.Position);
        }

        [Fact]
        public void UdpSocketExchangesTextWithItsPeer()
        {
            UDPSocket socket = new UDPSocket();
            socket.PeerAddress = IPAddress.Loopback;
            // The peer binds loopback port 8887, where UDPSocket is expected to send, and echoes
            // two datagrams back.
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 8887)))
            {
                Task echo = Task.Run(async () =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        UdpReceiveResult got = await peer.ReceiveAsync();
                        await peer.SendAsync(got.Buffer, got.Buffer.Length, got.RemoteEndPoint);
                    }
                });

                Assert.Equal("Success", socket.Send("hello"));
                Assert.Equal("hello", socket.Receive());
                Assert.Equal("Success", socket.Send("again"));
                Assert.Equal("again", socket.Receive());
                Assert.True(echo.Wait(5000));
            }

            // With the peer gone, the send still reports Success, since UDP gives no delivery
            // confirmation. Receive returns a timeout string instead of throwing.
            Assert.Equal("Success", socket.Send("nobody"));
            Assert.Equal("Operation Timeout", socket.Receive());

            Task loop = Task.Run(socket.ReceiveLoop);
            // The pause gives ReceiveLoop time to start waiting before Close, which must end the
            // loop within five seconds.
            Thread.Sleep(100);
            socket.Close();
            Assert.True(loop.Wait(5000));
        }
    }
}
