namespace App.Cryptography {
   /// <summary>Used internally.</summary>
   internal sealed class TaggedValue : TaggedBase
   {
      /// <summary>Used internally.</summary>
      public TaggedValue(int tag, string value) : base(tag, value)
      {
      }
   }
}
