/*
 * Checks start-up through the shared App fixture. Core's client is the Client singleton, the login
 * form was visible right after Core.Show, and the saved credentials log in by themselves. An empty
 * password is refused without a new connection, and a welcome that arrives in two reads is
 * answered once.
 */
using System.Windows.Forms;
using Torrodex.UI;
using Xunit;

namespace Torrodex.Tests
{
    [Collection("App")]
    public class ConnectionTests
    {
        private readonly App app;

        public ConnectionTests(App app)
        {
            this.app = app;
        }

        [Fact]
        public void Start_CoreBuildsItsClientAndShowsLogin()
        {
            Assert.Same(Client.instance, Core.instance.client);
            // loginShown was read in App's constructor right after core.Show(), before it waited
            // for the connection.
            Assert.True(app.loginShown);
        }

        [Fact]
        public void SavedLogin_LogsInByItself_AndAnEmptyFieldIsRefused()
        {
            Assert.NotNull(Window.instance);
            Assert.False(Core.login.Visible);
            Assert.Equal("alice", Me.Username);
            Assert.True(Me.autologin);

            Core.login.TryLogin("alice", "");

            Assert.Equal("Username and password are needed!", App.Find<Label>(Core.login, "lbstatus").Text);
            App.Wait(() => true);
            // No second connection reached the listener, so the refused attempt never dialled out.
            Assert.False(app.listener.Pending());
            Assert.Equal("alice", Me.Username);
        }

        [Fact]
        public void Welcome_SplitAcrossTwoReads_IsHandledOnce()
        {
            // split: 6 writes the length prefix and only part of the packet, then the rest 200 ms
            // later, so the client must join the two reads.
            app.Send(ServerPackets.welcome, p => { p.Write("Welcome"); p.Write(42); }, split: 6);

            App.Wait(() => Client.instance.myId == 42);
            // The fields come in the order id, username, account id, as the server's
            // welcomeReceived reads them.
            Packet welcomeReceived = app.Receive(ClientPackets.welcomeReceived);
            Assert.Equal(42, welcomeReceived.ReadInt());
            Assert.Equal("alice", welcomeReceived.ReadString());
            Assert.Equal(Me.NiloxID, welcomeReceived.ReadInt());
            app.Receive(ClientPackets.createparty);
            // Nothing else arrived in 300 ms, so the welcome was not handled a second time.
            Assert.True(app.Quiet());
        }
    }
}
