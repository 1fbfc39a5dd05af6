using System;

namespace Dravetor.Patterns.Promises {
  /// <summary>
  /// Settled once, by Resolve with the value or by Reject with the error.
  /// </summary>
  public class Promise<PromisedT> : IPromise<PromisedT> {
    private PromisedT value;
    private Exception error;
    private bool settled;

    public void Resolve(PromisedT value) {
      Settle();
      this.value = value;
    }

    public void Reject(Exception ex) {
      Settle();
      error = ex;
    }

    private void Settle() {
      if (settled) {
        throw new InvalidOperationException("A promise can only be resolved or rejected once.");
      }
      settled = true;
    }
  }
}
