// 服务引用 SystemServices 的数据协定与异步事件参数（与 SystemServiceClient.cs 同为生成的代码）
namespace QuavoNo.SystemServices {
    using System.Runtime.Serialization;
    
    [DataContract(Name="UserContext", Namespace="http://schemas.datacontract.org/2004/07/DrabeNex.Framework")]
    public partial class UserContext {
    }
    
    [DataContract(Name="FaultInfo", Namespace="http://schemas.datacontract.org/2004/07/DrabeNex.Framework")]
    public partial class FaultInfo {
    }
    
    [DataContract(Name="MembershipScopeView", Namespace="http://schemas.datacontract.org/2004/07/DrabeNex.Framework")]
    public partial class MembershipScopeView {
    }
    
    public partial class GetMembershipScopeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        /// <summary>
        /// The base stores exception, cancelled and userState, and exposes them to the Completed
        /// handler as Error, Cancelled and UserState.
        /// </summary>
        public GetMembershipScopeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    public partial class GetPageFullURLByUserNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        /// <summary>
        /// UserState hands back whatever object the caller passed in, which lets a handler tell
        /// several concurrent calls apart.
        /// </summary>
        public GetPageFullURLByUserNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    public partial class GetPageFullURLCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        /// <summary>
        /// A non-null exception makes the base's RaiseExceptionIfNecessary throw a
        /// TargetInvocationException around it, and a true cancelled makes it throw an
        /// InvalidOperationException.
        /// </summary>
        public GetPageFullURLCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
}
