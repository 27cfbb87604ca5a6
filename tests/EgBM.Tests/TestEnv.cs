using System;
using System.IO;
using EgBM;
using RTedge;
using Xunit;

// EdgeService and LogSave are process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EgBM.Tests
{
    static class TestEnv
    {
        /// <summary>The service with its runtime API, as Startup makes it.</summary>
        public static EdgeService Service()
        {
            EdgeService egs = EdgeService.GetInstance();
            egs.EGAPI ??= new edge_API();
            return egs;
        }

        public static object Tag(string tail)
        {
            object value = null;
            Assert.Equal(0, Service().EGAPI.EgTagRead("SERVICE.EgBM." + tail, ref value, false));
            return value;
        }

        /// <summary>A new empty folder, with the trailing separator the save classes expect.</summary>
        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "egbm-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path + Path.DirectorySeparatorChar;
        }
    }
}
