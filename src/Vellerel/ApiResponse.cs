/*
 * JSON reply envelope: a status flag, a typed payload, and per-field error lists whose first code
 * becomes an ErrorCode.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Vellerel
{
	internal class ApiResponse<T>
	{
		public bool status;
		public T data;

		public Dictionary<String, List<ApiResponseError>> errors;
	}

	internal class ApiResponseError {
		public string message;

		public int code;
	}
}
