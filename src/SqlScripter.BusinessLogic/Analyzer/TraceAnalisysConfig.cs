using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic.Analyzer
{
    /// <summary>The trace analysis settings: the server whose traces are read. No argument is used.</summary>
    public class TraceAnalisysConfig
    {
        public TraceAnalisysConfig(string[] args)
        {
        }

        public Server Server { get; set; }
    }
}
