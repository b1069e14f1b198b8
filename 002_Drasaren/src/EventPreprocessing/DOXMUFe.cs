using System.Collections.Generic;

namespace EventPreprocessing
{
  abstract class DOXMUFe<TEvent> : WGAGCPB
    where TEvent : DZMQKcf
  {
    public abstract IEnumerable<DZMQKcf> Process(TEvent inputEvent);
    public abstract IEnumerable<DZMQKcf> Flush();

    public IEnumerable<DZMQKcf> Process(DZMQKcf inputEvent)
    {
      // Any input that is not a TEvent triggers Flush instead, so a foreign event releases
      // everything buffered.
      TEvent typedEvent = inputEvent as TEvent;
      return typedEvent != null ? Process(typedEvent) : Flush();
    }
  }
}
