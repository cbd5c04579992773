/*
 * Plain data holder for an error reply: one flag and six strings. Each is exposed through a
 * get/set property over its own backing field, with no checks or conversion.
 */
namespace RALDATIA.Model
{
    public class ErrorRsp
    {

        /// <summary>
        /// IsError starts false and every string starts empty. A new instance therefore reads as
        /// "no error", and no string property returns null unless a caller assigns null.
        /// </summary>
        private bool _isError = false;
        private string _args = string.Empty;
        private string _code = string.Empty;
        private string _msg = string.Empty;
        private string _sub_code = string.Empty;
        private string _sub_msg = string.Empty;
        private string _depict = string.Empty;

        public bool IsError
        {
            get
            {
                return _isError;
            }
            set
            {
                _isError = value;
            }
        }

        public string args
        {
            get
            {
                return _args;
            }
            set
            {
                _args = value;
            }
        }

        public string code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }

        public string msg
        {
            get
            {
                return _msg;
            }
            set
            {
                _msg = value;
            }
        }

        public string sub_code
        {
            get
            {
                return _sub_code;
            }
            set
            {
                _sub_code = value;
            }
        }

        public string sub_msg
        {
            get
            {
                return _sub_msg;
            }
            set
            {
                _sub_msg = value;
            }
        }

        public string depict
        {
            get
            {
                return _depict;
            }
            set
            {
                _depict = value;
            }
        }
    }
}
