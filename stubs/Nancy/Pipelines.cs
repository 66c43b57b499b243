// Stand-in for Nancy 1.x (NuGet serves none): the request pipelines (before, after, on-error) of the
// application (IPipelines) and of each module.
using System;
using System.Collections.Generic;

namespace Nancy
{
    public abstract class Pipeline<TDelegate>
    {
        protected readonly List<TDelegate> Items = new List<TDelegate>();

        public IEnumerable<TDelegate> PipelineDelegates => Items;
        public void AddItemToStartOfPipeline(TDelegate item) => Items.Insert(0, item);
        public void AddItemToEndOfPipeline(TDelegate item) => Items.Add(item);
    }

    // Runs each hook in order; the first that returns a Response ends the request with it.
    public class BeforePipeline : Pipeline<Func<NancyContext, Response>>
    {
        public static BeforePipeline operator +(BeforePipeline pipeline, Func<NancyContext, Response> item)
        {
            pipeline.AddItemToEndOfPipeline(item);
            return pipeline;
        }

        public Response Invoke(NancyContext context)
        {
            foreach (var item in Items.ToArray())
            {
                var response = item(context);
                if (response != null) return response;
            }
            return null;
        }
    }

    public class AfterPipeline : Pipeline<Action<NancyContext>>
    {
        public static AfterPipeline operator +(AfterPipeline pipeline, Action<NancyContext> item)
        {
            pipeline.AddItemToEndOfPipeline(item);
            return pipeline;
        }

        public void Invoke(NancyContext context)
        {
            foreach (var item in Items.ToArray()) item(context);
        }
    }

    // Runs each handler in order; the first Response returned is sent (none: the engine sends a 500).
    public class ErrorPipeline : Pipeline<Func<NancyContext, Exception, Response>>
    {
        public static ErrorPipeline operator +(ErrorPipeline pipeline, Func<NancyContext, Exception, Response> item)
        {
            pipeline.AddItemToEndOfPipeline(item);
            return pipeline;
        }

        public Response Invoke(NancyContext context, Exception exception)
        {
            foreach (var item in Items.ToArray())
            {
                var response = item(context, exception);
                if (response != null) return response;
            }
            return null;
        }
    }
}

namespace Nancy.Bootstrapper
{
    public interface IPipelines
    {
        BeforePipeline BeforeRequest { get; set; }
        AfterPipeline AfterRequest { get; set; }
        ErrorPipeline OnError { get; set; }
    }

    public class Pipelines : IPipelines
    {
        public BeforePipeline BeforeRequest { get; set; } = new BeforePipeline();
        public AfterPipeline AfterRequest { get; set; } = new AfterPipeline();
        public ErrorPipeline OnError { get; set; } = new ErrorPipeline();
    }
}
