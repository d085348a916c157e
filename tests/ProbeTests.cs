/*
 * Checks the service's simple probes: the database check, an echo, and the location list, where a
 * location seeded under a unique name must appear exactly once with its key and URL.
 */
using Xunit;

public class ProbeTests : ServiceTest
{
    [Fact]
    public void CheckMethod_answers_1_when_the_database_answers()
    {
        Assert.Equal("1", Get("CheckMethod"));
    }

    [Fact]
    public void CheckService_echoes_the_input()
    {
        Assert.Equal("ping", Post<CheckService_RS>("CheckService", new { InputString = "ping" }).OutputString);
    }

    [Fact]
    public void Location_lists_the_seeded_location_and_refuses_a_wrong_key()
    {
        string name = "Branch " + NewId();
        // The unique name lets Assert.Single pick this row out from any other locations in the
        // table.
        int key = Sql<int>("INSERT INTO location (location_name, service_url) VALUES (@name, 'http://branch') RETURNING location_key", new { name });

        var answer = Post<Location_RS>("Location", new { AuthKey = Key });

        Assert.Equal("1", answer.Status.ResultCode);
        var location = Assert.Single(answer.Location, l => l.LocationName == name);
        Assert.Equal(key.ToString(), location.LocationKey);
        Assert.Equal("http://branch", location.ServiceURL);
        // A wrong AuthKey gives 101.
        Assert.Equal("101", Post<Location_RS>("Location", new { AuthKey = "wrong" }).Status.ResultCode);
    }
}
