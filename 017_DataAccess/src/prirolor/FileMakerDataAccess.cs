namespace prirolor
{
	internal static class FileMakerDataAccess
	{
		internal static string GetExceptionMessage<T0>(T0 exception, char key1, int key2) where T0 : System.Exception
		{
			return exception.Message;
		}

		internal static string GetMessage<T0>(T0 exception, char key1, int key2) where T0 : System.Exception
		{
			return exception.Message;
		}

		internal static string Describe<T0>(T0 exception, char key1, int key2) where T0 : System.Exception
		{
			return exception.Message;
		}

		internal static string GetErrorText<T0>(T0 exception, char key1, int key2) where T0 : System.Exception
		{
			return exception.Message;
		}
	}
}
