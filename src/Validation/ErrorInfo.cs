/*
 * Holds one error message that the validators fill in when a check fails.
 */
using System;


namespace TouchDesigner.Validation
{
    public class ErrorInfo
    {
        private String  errorText;

        public String  ErrorText
        {
            get { return errorText; }
            set { errorText = value; }
        }
    }
}
