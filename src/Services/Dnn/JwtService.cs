/*
 * Reaches into the separately installed DNN JWT auth assembly by type name. It builds compiled
 * expression-tree delegates that create its controller, validate tokens, construct login data and
 * log a user in, so repeated calls avoid reflection. The constructor only probes whether the
 * controller type resolves and wires each delegate into a Lazy, so nothing is built or compiled
 * until first use. Every delegate that calls the controller embeds the one instance from
 * _jwtController as a constant, so that instance is created during the first such compile and
 * shared afterwards. LoginUser chains three delegates: build LoginData, invoke LoginUser, then map
 * the result to JwtLoginResult.
 */
using System;
using System.Linq.Expressions;
using System.Net.Http;
using SelteRo.Common2.Model;

namespace SelteRo.Common2.Services.Dnn
{
    public class JwtService : IJwtService
    {
        /// <summary>
        /// Holds the single controller instance, which is created when the first call delegate is
        /// built because each of those reads Value while building its expression.
        /// </summary>
        private readonly Lazy<object> _jwtController;
        /// <summary>
        /// Each Lazy uses the default thread-safe mode, so its factory runs once even under
        /// concurrent first calls. If the factory throws, for example because the assembly or a
        /// member is missing, that exception is cached and rethrown on every later Value access.
        /// </summary>
        private readonly Lazy<Func<string, string>> _validateAuthorizationValue;
        private readonly Lazy<Func<HttpRequestMessage, string>> _validateToken;
        private readonly Lazy<Func<string, string, object>> _newLoginData;
        private readonly Lazy<Func<HttpRequestMessage, object, object>> _userLogin;
        private readonly Lazy<Func<object, JwtLoginResult>> _convertResult;
        private Type _jwtControllerType;
        /// <summary>
        /// Only LoginUser consults this flag; ValidateToken and ValidateAuthorizationValue go
        /// straight to their Lazy delegates, which throw when the assembly is absent.
        /// </summary>
        private bool _isInstalled;

        public JwtService()
        {
            // Type.GetType returns null instead of throwing when the assembly-qualified name does
            // not resolve, so a missing provider yields false here.
            _isInstalled = TryGetJwtControllerType(out _jwtControllerType);

            _jwtController = new Lazy<object>(CreateJwtController);
            
            _validateAuthorizationValue = new Lazy<Func<string, string>>(CompileValidateJwtMethod);
            
            _validateToken = new Lazy<Func<HttpRequestMessage, string>>(CompileValidateTokenJwtMethod);
            
            // compiled lambda literal factory method that creates a new instance of the type LoginData with the Username and Password fields populated by the passed in values.
            _newLoginData = new Lazy<Func<string, string, object>>(CreateJwtLoginData);
            
            _userLogin = new Lazy<Func<HttpRequestMessage, object, object>>(CompileLoginJwtMethod);
            
            // compiled lambda literal function that casts whatever object instance implementing LoginResultData property convention into a JwtLoginResult model to persist.
            _convertResult = new Lazy<Func<object, JwtLoginResult>>(ConvertJwtLoginResponse);
        }
        
        /// <summary>
        /// When the provider is absent, this returns an error result without touching any Lazy
        /// member, so no factory exception is raised on this path.
        /// </summary>
        public JwtLoginResult LoginUser(HttpRequestMessage request, JwtLoginRequest loginRequest)
        {
            if (!_isInstalled)
            {
                return new JwtLoginResult()
                {
                    Error = "not_installed"
                };
            }

            // Username and password are copied into the DNN LoginData type, and the object stays
            // untyped because that type is only known at run time.
            var loginData = _newLoginData.Value(loginRequest.Username, loginRequest.Password);
            var dnnResult = _userLogin.Value(request, loginData);
            // The DNN result must be a LoginResultData instance, since the converter casts it to
            // that type before copying properties by name.
            return _convertResult.Value(dnnResult);
        }
        
        public string ValidateToken(HttpRequestMessage request)
        {
            return _validateToken.Value(request);
        }

        public string ValidateAuthorizationValue(string authorizationValue)
        {
            return _validateAuthorizationValue.Value(authorizationValue);
        }

        // 
        // The following methods use a combination of Type and MethodInfo reflection to
        // extract existing internal method from the DNN JWT dll without exposing them publically
        //

        private Func<string, string> CompileValidateJwtMethod()
        {
            var jwtControllerType = Type.GetType("Dnn.AuthServices.Jwt.Components.Common.Controllers.JwtController,Dnn.AuthServices.Jwt");
            if (jwtControllerType == null)
                throw new Exception("Failed to initialize the JWT Controller. Make sure that the 'DNN JWT Auth Handler' provider is installed");

            // Looks up a non-public instance overload taking exactly one string; the binder and
            // empty modifier array are what this five-argument GetMethod overload requires.
            var method = jwtControllerType.GetMethod("ValidateAuthorizationValue", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, Type.DefaultBinder, new Type[] { typeof(string) }, Array.Empty<System.Reflection.ParameterModifier>());
            if (method == null)
                throw new Exception("Failed to validate JWT token. ValidateAuthorizationValue not found in JwtController.");

            var authorizationParam = Expression.Parameter(typeof(string), "authorization");
            // The controller instance is baked in as a constant, so the compiled delegate always
            // calls the same object, and reading _jwtController.Value here forces its creation.
            var callJwtValidate = Expression.Lambda<Func<string, string>>(Expression.Call(Expression.Constant(_jwtController.Value), method, authorizationParam), "ValidateAuthorizationValue", new[] {authorizationParam});

            return callJwtValidate.Compile();
        }
        
        /// <summary>
        /// Example: the delegate called with ("u", "p") returns a new LoginData with Username "u"
        /// and Password "p", typed as object. Username and Password are looked up as public fields,
        /// not properties.
        /// </summary>
        private Func<string, string, object> CreateJwtLoginData()
        {
            var loginDataType = Type.GetType("Dnn.AuthServices.Jwt.Components.Entity.LoginData,Dnn.AuthServices.Jwt");
            if (loginDataType  == null)
                throw new Exception("Failed to create JWT LoginData model. Make sure that the 'DNN JWT Auth Handler' provider is installed");
            
            var usernameField = loginDataType.GetField("Username");
            var passwordField = loginDataType.GetField("Password");
            
            var loginDataCreator = Expression.New(loginDataType);
            var usernameParam = Expression.Parameter(typeof(string), "username"); // first parameter in lambda
            var passwordParam = Expression.Parameter(typeof(string), "password"); // second parameter in lambda

            var memberBinds = new[]
            {
                Expression.Bind(usernameField, usernameParam),
                Expression.Bind(passwordField, passwordParam),
            };

            var memberInit = Expression.MemberInit(loginDataCreator, memberBinds);
            var convertToObject = Expression.Convert(memberInit, typeof(object));
            var createLoginData = Expression.Lambda<Func<string, string, object>>(convertToObject, usernameParam, passwordParam);
            return createLoginData.Compile();
        }
        
        private Func<HttpRequestMessage, object, object> CompileLoginJwtMethod()
        {
            var jwtControllerType = Type.GetType("Dnn.AuthServices.Jwt.Components.Common.Controllers.JwtController,Dnn.AuthServices.Jwt");
            if (jwtControllerType == null)
                throw new Exception("Failed to initialize the JWT Controller. Make sure that the 'DNN JWT Auth Handler' provider is installed");

            var loginDataType = Type.GetType("Dnn.AuthServices.Jwt.Components.Entity.LoginData,Dnn.AuthServices.Jwt");
            if (loginDataType  == null)
                throw new Exception("Failed to login user through JWT. LoginData model not found.");
            
            // This GetMethod overload finds only public methods, so LoginUser must be public with
            // exactly (HttpRequestMessage, LoginData) parameters.
            var method = jwtControllerType.GetMethod("LoginUser", new[] { typeof(HttpRequestMessage), loginDataType });
            if (method == null)
                throw new Exception("Failed to validate JWT token. ValidateAuthorizationValue not found in JwtController.");

            var requestParam = Expression.Parameter(typeof(HttpRequestMessage), "request");
            // loginData arrives as object and is cast back to LoginData inside the delegate, so
            // passing any other type fails with InvalidCastException at call time.
            var loginDataParam = Expression.Parameter(typeof(object), "loginData");
            var callJwtLogin = Expression.Lambda<Func<HttpRequestMessage, object, object>>(
                Expression.Convert(
                    Expression.Call(
                        Expression.Constant(_jwtController.Value), 
                        method, 
                        requestParam, // first param of the convert lambda and the first param to the LoginUser method call
                        Expression.Convert(
                            loginDataParam, 
                            loginDataType)), // second param of the convert lambda with which we create the actual data for LoginUser
                    typeof(object) // return value of the convert object lambda
                ),
                "LoginUser", new[] {requestParam, loginDataParam});

            return callJwtLogin.Compile();
        }
        
        private Func<HttpRequestMessage, string> CompileValidateTokenJwtMethod()
        {
            var jwtControllerType = Type.GetType("Dnn.AuthServices.Jwt.Components.Common.Controllers.JwtController,Dnn.AuthServices.Jwt");
            if (jwtControllerType == null)
                throw new Exception("Failed to initialize the JWT Controller. Make sure that the 'DNN JWT Auth Handler' provider is installed");

            // Matched as a public method taking only the request, and the delegate returns the
            // controller's string result unchanged.
            var method = jwtControllerType.GetMethod("ValidateToken", new[] { typeof(HttpRequestMessage) });
            if (method == null)
                throw new Exception("Failed to validate JWT token. ValidateToken not found in JwtController.");

            var requestParam = Expression.Parameter(typeof(HttpRequestMessage), "request");
            var callJwtValidate = Expression.Lambda<Func<HttpRequestMessage, string>>(Expression.Call(Expression.Constant(_jwtController.Value), method, requestParam), "ValidateToken", new[] {requestParam});

            return callJwtValidate.Compile();
        }

        /// <summary>
        /// Builds a delegate equivalent to new JwtLoginResult { UserId = r.UserId, DisplayName =
        /// r.DisplayName, AccessToken = r.AccessToken, RenewalToken = r.RenewalToken, Error =
        /// r.Error }, where r is the argument cast to LoginResultData.
        /// </summary>
        private Func<object, JwtLoginResult> ConvertJwtLoginResponse()
        {
            var loginResultDataType = Type.GetType("Dnn.AuthServices.Jwt.Components.Entity.LoginResultData,Dnn.AuthServices.Jwt");

            var modelType = typeof(JwtLoginResult);
            var userIdPropertyModel = modelType.GetProperty("UserId");
            var displayNamePropertyModel = modelType.GetProperty("DisplayName");
            var accessTokenPropertyModel = modelType.GetProperty("AccessToken");
            var refreshTokenPropertyModel = modelType.GetProperty("RenewalToken");
            var errorPropertyModel = modelType.GetProperty("Error");
            
            var modelCreator = Expression.New(modelType);
            var paramDnnResult = Expression.Parameter(typeof(object), "dnnResult");
            // An argument of another type makes the compiled delegate throw InvalidCastException,
            // and a null argument fails once the properties are read.
            var convertedParam = Expression.Convert(paramDnnResult, loginResultDataType);
            
            // Properties are matched by name, and each source property type must be assignable to
            // the model property it binds to, or Expression.Bind throws when this factory first
            // runs.
            var memberBinds = new[]
            {
                Expression.Bind(userIdPropertyModel, Expression.Property(convertedParam, "UserId")),
                Expression.Bind(displayNamePropertyModel, Expression.Property(convertedParam, "DisplayName")),
                Expression.Bind(accessTokenPropertyModel, Expression.Property(convertedParam, "AccessToken")),
                Expression.Bind(refreshTokenPropertyModel, Expression.Property(convertedParam, "RenewalToken")),
                Expression.Bind(errorPropertyModel, Expression.Property(convertedParam, "Error")),
            };

            var memberInit = Expression.MemberInit(modelCreator, memberBinds);
            var castResultsMethod = Expression.Lambda<Func<object, JwtLoginResult>>(memberInit, paramDnnResult);

            return castResultsMethod.Compile();
        }

        /// <summary>
        /// Builds and immediately invokes a one-off lambda around the public parameterless
        /// constructor; this runs once, through the Lazy that owns the instance.
        /// </summary>
        private object CreateJwtController()
        {
            var jwtControllerType = Type.GetType("Dnn.AuthServices.Jwt.Components.Common.Controllers.JwtController,Dnn.AuthServices.Jwt");
            if (jwtControllerType == null)
                throw new Exception("Failed to initialize the JWT Controller. Make sure that the 'DNN JWT Auth Handler' provider is installed");
            
            return Expression.Lambda<Func<dynamic>>(Expression.New(jwtControllerType.GetConstructor(Type.EmptyTypes))).Compile()();
        }


        /// <summary>
        /// Hands back the resolved controller type, or null when it does not resolve, and reports
        /// which case occurred.
        /// </summary>
        private bool TryGetJwtControllerType(out Type jwtControllerType)
        {
            jwtControllerType = Type.GetType("Dnn.AuthServices.Jwt.Components.Common.Controllers.JwtController,Dnn.AuthServices.Jwt");

            return jwtControllerType != null;
        }
    }
}
