using System;

namespace Dravetor.Patterns.Promises {
  /// <summary>
  /// A value that arrives later, or the exception that stopped it.
  /// </summary>
  public interface IPromise<PromisedT> {
    /// <summary>
    /// onRejected sees the exception; the returned promise resolves with the same value or
    /// rejects with the same exception.
    /// </summary>
    IPromise<PromisedT> Catch(Action<Exception> onRejected);

    /// <summary>
    /// Ends a chain: onResolved runs with the value; a rejection is not handled here.
    /// </summary>
    void Done(Action<PromisedT> onResolved);
  }
}
