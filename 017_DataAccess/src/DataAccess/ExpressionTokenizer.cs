using System.Collections;
using nsoftware.IPWorks;
using MelmeTro.core;

namespace DataAccess
{
  internal sealed class ExpressionTokenizer
  {
    private int position;
    private int mode;
    private DefaultEIMAPEvents.ParseState state;

    static ExpressionTokenizer()
    {
      // Runs once per application domain, before the first instance is created.
      QueryNormalizer2.RegisterResourceResolver();
    }

    public ExpressionTokenizer(string expression, int options)
    {
      this.state = new DefaultEIMAPEvents.ParseState();
      int initialPosition = 0;
      this.state.Position = initialPosition;
      IEnumerable trimmed = Utilities.GetTrimmedInput(expression);
      // The cast yields null when the trimmed input is not a string, so Text can be null here.
      this.state.Text = trimmed as string;
      this.position = 0;
      this.mode = -1;
      this.state.Position = options;
    }

    public bool HasNext()
    {
      // With no text there is nothing left to read, whatever the position.
      if (Utilities.IsNullOrEmpty(this.state.Text))
        return false;
      return this.position < execmodel.ExistsExecutor.ParseOrLength<string>(this.state.Text, 'Ή', 'ν');
    }

    public int GetPosition()
    {
      return this.position;
    }

    public int GetMode()
    {
      return this.mode;
    }
  }
}
