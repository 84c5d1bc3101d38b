using System;
using System.IO;
using Finkit.ManicTime.Shared.Plugins;
using Plugins.Socket;
using Xunit;

public class SocketTests
{
    [Fact]
    public void Registration_stops_at_the_hidden_port_and_names()
    {
        var exception = Assert.Throws<TypeInitializationException>(() => new PluginRegistrator(new ServiceRegistry()));
        Assert.IsType<NotSupportedException>(exception.InnerException.InnerException);
    }

    [Fact]
    public void Example_host_reports_the_stop_with_a_failing_exit_code()
    {
        var output = new StringWriter();
        Assert.Equal(1, PluginHost.Program.Run(new[] { "socket" }, output));
        Assert.StartsWith("stopped: System.NotSupportedException: Embedded strings and values are not decoded.", output.ToString());
    }
}
