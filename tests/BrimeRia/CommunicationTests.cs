/*
 * Exercises the communication client and helpers against the in-process echo service.
 * ObjectClientTests call it through ObjectClient, synchronously with Invoke and with a callback
 * through Begin, and set the service's Probe to read on the service side what the client's headers
 * carried. The EchoHost fixture and its service are shared by every test of that class, so the
 * constructor, which xUnit runs before each test, clears Probe. SerializationTests round-trip
 * entities through DataContractSerializerXmlHelper, and HelperTests pin StringHelper conversions
 * and the cases of ClientEventArgs.GetResult.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using BrimeRia.Infra.Communication;
using BrimeRia.Infra.Communication.Client;
using BrimeRia.Infra.ExceptionHandling.Entities;
using BrimeRia.Infra.Security.Entities;
using Xunit;

namespace Backend.Tests.BrimeRia
{
    public class ObjectClientTests : IClassFixture<EchoHost>
    {
        /// <summary>
        /// One id for the whole run; InvokeSeeingHeaders sends it and the first test expects the
        /// service to read it back.
        /// </summary>
        static readonly Guid CallId = Guid.NewGuid();
        readonly EchoHost host;

        public ObjectClientTests(EchoHost host)
        {
            this.host = host;
            // Without this, a probe left by an earlier test would run, or throw, inside this
            // test's calls.
            host.Service.Probe = null;
        }

        object[] InvokeSeeingHeaders(bool handlesFaults, UserToken token)
        {
            object[] seen = null;
            // Runs inside Echo with the service's OperationContext and keeps, in this order, the
            // method name, call id, session token id (null when no token arrived) and
            // fault-handling flag that the service reads; tests compare against these four slots.
            host.Service.Probe = c => seen = new object[] { Global.GetMethodName(c), Global.GetCallId(c), Global.GetToken(c)?.SessionTokenId, Global.HandlesFaults(c) };
            using (var client = host.Client<IEcho>())
            {
                // The three settings go on before Invoke so they apply to this call, replacing the
                // fixture's default token.
                client.HandlesFaults = handlesFaults;
                client.CallID = CallId;
                client.Token = token;
                Assert.Equal("echo:a", client.Invoke("Echo", "a"));
            }
            return seen;
        }

        ClientEventArgs BeginAndWait(string text)
        {
            // The callback runs on another thread; args is read only after Wait returns true, so
            // it holds the callback's value, and an unfinished call fails the test after 30
            // seconds instead of hanging it.
            ClientEventArgs args = null;
            using (var done = new ManualResetEventSlim())
            using (var client = host.Client<IEchoAsync>())
            {
                // Begin takes the operation name, the callback, a user state that comes back as
                // UserState, and then the operation's arguments.
                client.Begin("Echo", (s, e) => { args = e; done.Set(); }, "state", text);
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }
            return args;
        }

        [Fact]
        public void InvokeCallsTheOperationAndSendsMethodNameCallIdAndToken()
        {
            Assert.Equal(new object[] { "Echo", CallId, "token-1", false }, InvokeSeeingHeaders(false, new UserToken("token-1")));
        }

        [Fact]
        public void InvokeHandlingFaultsSendsNoHeaders()
        {
            // With HandlesFaults set, the service gets an empty method name, an empty call id and
            // no token even though one was given, while its fault-handling flag reads true.
            Assert.Equal(new object[] { string.Empty, Guid.Empty, null, true }, InvokeSeeingHeaders(true, new UserToken("token-1")));
        }

        [Fact]
        public void InvokeWorksWithoutAToken()
        {
            // Slot 2 is the session token id.
            Assert.Null(InvokeSeeingHeaders(false, null)[2]);
        }

        /// <summary>
        /// Made with the parameterless base constructor, so the client reaches the host only
        /// through the ChannelFactory set here.
        /// </summary>
        private class DerivedClient : ObjectClient<IEcho>
        {
            public DerivedClient(EndpointAddress address)
            {
                ChannelFactory = new ChannelFactory<IEcho>(new BasicHttpBinding(), address);
            }
        }

        [Fact]
        public void AClientMadeWithoutArgumentsCallsTheFactoryItIsGiven()
        {
            using (var client = new DerivedClient(host.Address))
                Assert.Equal("echo:e", client.Invoke("Echo", "e"));
        }

        [Fact]
        public void InvokeRaisesTheServiceFaultUnwrapped()
        {
            // The service throws; ThrowsAny accepts FaultException or any type derived from it, so
            // the test holds whichever the client raises, as long as it is not wrapped in another
            // exception.
            host.Service.Probe = c => throw new InvalidOperationException("boom");
            using (var client = host.Client<IEcho>())
                Assert.ThrowsAny<FaultException>(() => client.Invoke("Echo", "a"));
        }

        [Fact]
        public void BeginDeliversTheResultToTheCallback()
        {
            var args = BeginAndWait("b");
            Assert.Equal(("echo:b", "state"), (args.GetResult<string>(), args.UserState));
        }

        [Fact]
        public void BeginTurnsAFaultHeaderIntoFaultNttException()
        {
            // The probe sets a fault header but the operation still returns, so the callback gets
            // both the result and a FaultNttException whose code is the message's leading
            // APP10186.
            host.Service.Probe = c => Global.SetFault(new FaultNtt("APP10186 not in context"), c);
            var args = BeginAndWait("c");
            Assert.Equal("APP10186", Assert.IsType<FaultNttException>(args.Exception).Fault.ErrorCode);
            Assert.Equal("echo:c", args.Result);
        }

        [Fact]
        public void GlobalHeadersReadBackOnTheService()
        {
            Guid entity = Guid.NewGuid(), workspace = Guid.NewGuid();
            var when = new DateTime(2020, 1, 2, 0, 0, 0, DateTimeKind.Utc);
            object[] seen = null;
            host.Service.Probe = c =>
            {
                Guid id = Guid.Empty;
                string family = null;
                Global.GetRecentEntity(ref id, ref family, c);
                seen = new object[] { Global.GetIsZipped(c), Global.IsZippedHeader(c.RequestContext.RequestMessage), Global.GetWorkspaceId(c), Global.GetCallTime(c), Global.GetInternalSessionToken(c), id, family };
            };
            // A raw channel instead of ObjectClient: headers set through Global inside
            // OperationContextScope go out with the one call made in that scope, and the probe
            // reads each back, the zipped flag both through Global and straight from the request
            // message.
            var factory = new ChannelFactory<IEcho>(new BasicHttpBinding(), host.Address);
            var channel = factory.CreateChannel();
            using (new OperationContextScope((IContextChannel)channel))
            {
                var c = OperationContext.Current;
                Global.SetIsZipped(true, c);
                Global.SetWorkspaceId(workspace, c);
                Global.SetCallTime(when, c);
                Global.SetInternalSessionToken("session-1", c);
                Global.SetRecentEntity(entity, "DOCUMENT", c);
                channel.Echo("d");
            }
            factory.Close();
            Assert.Equal(new object[] { true, true, workspace, when, "session-1", entity, "DOCUMENT" }, seen);
        }
    }

    public class SerializationTests
    {

        /// <summary>
        /// generic picks the DataContractSerializerXmlHelper&lt;T&gt; pair, otherwise the
        /// Type-taking pair; the same preserve flag goes to writing and to reading.
        /// </summary>
        static T RoundTrip<T>(T value, bool preserve, bool generic)
        {
            if (generic)
                return DataContractSerializerXmlHelper<T>.BuildFromDataContractXml(DataContractSerializerXmlHelper<T>.GetDataContractXml(value, preserve), preserve);
            var xml = DataContractSerializerXmlHelper.GetDataContractXml(typeof(T), value, preserve);
            return (T)DataContractSerializerXmlHelper.BuildFromDataContractXml(xml, typeof(T), preserve);
        }

        [Theory]
        [InlineData(true, true), InlineData(false, true)]
        [InlineData(true, false), InlineData(false, false)]
        public void RolesAndPermissionSetsRoundTrip(bool preserve, bool generic)
        {
            // A non-ASCII name checks that the text survives; Assert.Same then checks that the
            // copied collection points back to the copied role, not to another instance.
            var role = new RoleOLSEntity { ID = 3, Name = "\u00E9diteur" };
            role.OperationOLSCollection.Add(new OperationOLSEntity { ID = 7, Name = "read" });
            var roleCopy = RoundTrip(role, preserve, generic);
            Assert.Equal((3L, "\u00E9diteur"), (roleCopy.ID, roleCopy.Name));
            Assert.Same(roleCopy, roleCopy.OperationOLSCollection.Role);
            Assert.Equal("read", Assert.Single(roleCopy.OperationOLSCollection).Name);

            var participant = Guid.NewGuid();
            var set = new PermissionSetOLSCollection(9, participant, 2);
            // Items is non-public, so entries are added through reflection; the cast requires it
            // to be a List<PermissionSetOLSEntity>.
            var items = (List<PermissionSetOLSEntity>)set.GetType().GetProperty("Items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(set);
            items.Add(new PermissionSetOLSEntity { ID = 1, RoleName = "editor" });
            items.Add(new PermissionSetOLSEntity { ID = 2, ObjectId = participant });
            var setCopy = RoundTrip(set, preserve, generic);
            Assert.Equal((9L, participant, 2, "editor", participant), (setCopy.TenantId, setCopy.ParticipantId, setCopy.ParticipantTypeId, setCopy[0].RoleName, setCopy[1].ObjectId));
        }

        [Fact]
        public void EmptyXmlThrowsArgumentNullException()
        {
            // Empty XML gives ArgumentNullException from both the Type-taking and the generic
            // helper, not an XML parse error.
            Assert.Throws<ArgumentNullException>(() => DataContractSerializerXmlHelper.BuildFromDataContractXml("", typeof(RoleOLSEntity), false));
            Assert.Throws<ArgumentNullException>(() => DataContractSerializerXmlHelper<RoleOLSEntity>.BuildFromDataContractXml("", false));
        }
    }

    public class HelperTests
    {
        [Fact]
        public void StringHelperConvertsAsItsCommentsSay()
        {
            Assert.Equal("1;2;3", StringHelper.ConvertArrayIntToString(new[] { 1, 2, 3 }, ";"));
            Assert.Equal("", StringHelper.ConvertArrayIntToString(new int[0], ";"));
            Assert.Throws<ArgumentNullException>(() => StringHelper.ConvertArrayIntToString(null, ";"));
            // The three leading bytes are the UTF-8 byte order mark, kept as U+FEFF, and the
            // invalid byte 0xFF becomes the replacement character U+FFFD; encoding é gives the two
            // bytes C3 A9.
            Assert.Equal("\uFEFFa\uFFFD", StringHelper.UTF8ByteArrayToString(new byte[] { 0xEF, 0xBB, 0xBF, (byte)'a', 0xFF }));
            Assert.Equal(new byte[] { (byte)'a', 0xC3, 0xA9 }, StringHelper.StringToUTF8ByteArray("a\u00E9"));
        }

        [Fact]
        public void GetResultFollowsItsCases()
        {
            var stored = new InvalidOperationException();
            // GetResult cases: a stored exception is rethrown as the same instance even when
            // Result is set, a null Result gives the type's default (0 for int), and a Result of
            // another type throws a plain Exception naming both types.
            Assert.Same(stored, Assert.Throws<InvalidOperationException>(() => new ClientEventArgs { Result = "x", Exception = stored }.GetResult<string>()));
            Assert.Equal("x", new ClientEventArgs { Result = "x" }.GetResult<string>());
            Assert.Equal(0, new ClientEventArgs().GetResult<int>());
            var wrongType = Assert.Throws<Exception>(() => new ClientEventArgs { Result = 5 }.GetResult<string>());
            Assert.Equal("Object of type Int32 was returned when String is expected", wrongType.Message);
        }
    }
}
