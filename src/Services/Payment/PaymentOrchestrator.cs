/*
 * Runs the payment side of orders. It creates an order for a plan or for a subscription renewal,
 * then settles it at once when the price is zero, charges a stored customer through a gateway, or
 * opens a gateway checkout session and returns a redirect. A checkout session id is saved on its
 * order, and VerifyPayment later finds the order by that id and asks the same gateway to confirm
 * it. It then marks the order paid and creates or renews the subscription. PaymentGatewayFactory
 * picks the gateway service for each call from the request's or the order's PaymentGateway value,
 * and each public method logs exceptions and returns them as a localized failure Result.
 */
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Domain.Services;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Dtos;
using SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways;
using SeldeLia.DevKit.Payment.Resources;
using SeldeLia.DevKit.Payment.Services.Orders;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Payment.Services.Payment;

/// <summary>
/// Coordinates users, plans, orders, subscriptions and gateways for one payment operation at a
/// time; the services are injected and the class keeps no state of its own between calls.
/// </summary>
internal class PaymentOrchestrator(IOrderService orderService, ISubscriptionAccessorService subscriptionService, IPlanAccessorService planService,
    ICurrentUser currentUser, PaymentGatewayFactory paymentGatewayFactory, IUserAccessorService userService,
    IStringLocalizer<PaymentResource> localizer, IOrderRepository orderRepository,
    IInternalOrderService internalOrderService, ILogger<PaymentOrchestrator> logger,
    ISettingAccessorService settingAccessorService, ICulture culture) : IPaymentOrchestrator
{
    /// <summary>
    /// Each constructor parameter is stored unchanged in a readonly field, and these fields are the
    /// only state the class holds.
    /// </summary>
    private readonly IOrderService _orderService = orderService;
    private readonly ISubscriptionAccessorService _subscriptionService = subscriptionService;
    private readonly IPlanAccessorService _planService = planService;
    private readonly ICurrentUser _currentUser = currentUser;
    private readonly PaymentGatewayFactory _paymentGatewayFactory = paymentGatewayFactory;
    private readonly IUserAccessorService _userService = userService;
    private readonly IStringLocalizer<PaymentResource> _localizer = localizer;
    private readonly IOrderRepository _orderRepository = orderRepository;
    private readonly IInternalOrderService _internalOrderService = internalOrderService;
    private readonly ILogger<PaymentOrchestrator> _logger = logger;
    private readonly ISettingAccessorService _settingAccessorService = settingAccessorService;
    private readonly ICulture _culture = culture;

    /// <summary>
    /// Starts a first purchase of a plan for the current user, or for a user found or registered by
    /// the request's email. It loads the plan, creates a subscription or product order, and then
    /// settles a zero-price order at once or opens a checkout session. Example: a subscription plan
    /// with FirstOrderPrice 0 returns Completed with a new subscription, while FirstOrderPrice 10
    /// returns RedirectRequired with the gateway's URL.
    /// </summary>
    public async Task<Result<PaymentResultDto>> ProcessOneTimePayment(PaymentRequestDto input, Dictionary<string, string>? customOrderAttributes = null)
    {
        try
        {
            // Later steps merge and pass this dictionary without null checks, so a missing
            // argument becomes an empty dictionary here.
            customOrderAttributes ??= [];
            var userId = _currentUser.GetUserId();
            var userEmail = _currentUser.GetEmail();
            // An anonymous caller is matched to an existing account by email only; no password is
            // checked when the email is already registered.
            if (!_currentUser.IsAuthenticated())
            {
                userId = await _userService.GetUserIdByEmailIfExists(input.UserEmail);
                userEmail = input.UserEmail;
                if (userId.IsNullOrEmptyOrWhiteSpace())
                {
                    // UserName and UserPassword are read with the null-forgiving operator, so they
                    // are only needed on this path, when no account exists for the email.
                    var registerUserResult = await _userService.RegisterUser(input.UserName!, input.UserEmail, input.UserPassword!);
                    if (!registerUserResult.IsSuccess)
                    {
                        _logger.LogError("Failed to register the user {UserEmail} while processing the payment!", input.UserEmail);
                        return Result.Failure<PaymentResultDto>(registerUserResult.Errors, registerUserResult.Message);
                    }

                    userId = registerUserResult.Value!.EntityId;
                }
            }
            // The plan is loaded before any order exists, so an unknown plan id fails without
            // writing anything.
            var getPlanResult = await _planService.GetPlanById(input.PlanId);
            if (!getPlanResult.IsSuccess)
            {
                _logger.LogError("Failed to get the plan with id {PlanId} while processing the payment for user {UserEmail}", input.PlanId, input.UserEmail);
                return Result.Failure<PaymentResultDto>(getPlanResult.Errors, getPlanResult.Message);
            }

            var plan = getPlanResult.Value!;
            // Blocks a second active subscription to the same plan. The check runs before order
            // creation, so no order is left behind when it fails.
            if (plan.IsSubscriptionPlan)
            {
                var userHasActiveSubscription = await _subscriptionService.UserHasAnyActiveSubscription(userId, plan.Id);
                if (userHasActiveSubscription)
                {
                    return Result.Failure<PaymentResultDto>(_localizer[PaymentResource.User_Already_Has_An_Active_Subscription]);
                }
            }

            Result<CommandResult> orderResult;
            if (plan.IsSubscriptionPlan)
            {
                orderResult = await CreateSubscriptionOrder(userId, plan, customOrderAttributes, input.PaymentGateway);
            }
            else
            {
                orderResult = await CreateProductOrder(userId, plan, customOrderAttributes, input.PaymentGateway);
            }

            if (!orderResult.IsSuccess)
            {
                _logger.LogError("Failed to create the order for user {UserEmail} while processing the payment for plan {PlanId}", input.UserEmail, input.PlanId);
                return Result.Failure<PaymentResultDto>(orderResult.Errors, orderResult.Message);
            }

            // The free path settles the order without any gateway call, so no transaction or
            // customer id is recorded for it.
            if (plan.FirstOrderPrice == Decimal.Zero)
            {
                return await ProcessFreePayment(userId, orderResult.Value!.EntityId, plan, plan.IsSubscriptionPlan, customOrderAttributes);
            }

            // The userEmail from the current user, or the request email for anonymous callers, is
            // the address handed to the gateway checkout.
            return await ProccessNotFreePayment(orderResult.Value!.EntityId, plan, userEmail, plan.IsSubscriptionPlan, input.PaymentGateway);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to process the payment for user {UserEmail}.", input.UserEmail);
            // The exception is logged, and the caller gets only the localized checkout-failure
            // message, whichever step threw.
            return Result.Failure<PaymentResultDto>(_localizer[PaymentResource.CreateCheckoutSession_Failed]);
        }
    }

    /// <summary>
    /// Renews a subscription by charging the customer stored on it, with no user interaction. The
    /// steps run in order: create the renewal order, charge if the price is above zero, mark the
    /// order paid, then extend the subscription. A null gateway is passed on so the renewal order
    /// reuses the gateway of the subscription's earlier order.
    /// </summary>
    public async Task<Result<PaymentResultDto>> ProcessAutoRenewalPayment(string subscriptionId, Dictionary<string, string>? customOrderAttributes = null)
    {
        try
        {
            var getSubscriptionResult = await _subscriptionService.GetSubscription(subscriptionId);
            if (!getSubscriptionResult.IsSuccess)
            {
                _logger.LogError("Auto renewal payment failed because the subscription with id {SubscriptionId} was not found!", subscriptionId);
                return Result.Failure<PaymentResultDto>(getSubscriptionResult.Errors, getSubscriptionResult.Message);
            }

            // AutoRenewalIsAllowed is checked here, while the manual path checks RenewalIsAllowed,
            // so a subscription can allow one kind of renewal and not the other.
            if (!getSubscriptionResult.Value!.AutoRenewalIsAllowed)
            {
                _logger.LogError("Auto renewal payment failed because the subscription with id {SubscriptionId} is not active anymore or it's not allowed to renew automatically!", subscriptionId);
                return Result.Failure<PaymentResultDto>(_localizer[PaymentResource.Subscription_Not_Allowed_To_Renew_Automatically]);
            }

            var createOrderResult = await CreateSubscriptionRenewalOrder(getSubscriptionResult.Value!, null, customOrderAttributes);
            if (!createOrderResult.IsSuccess)
            {
                _logger.LogError("Auto renewal payment failed for the subscription with id {SubscriptionId} because the order creation failed!", subscriptionId);
                return Result.Failure<PaymentResultDto>(createOrderResult.Errors, createOrderResult.Message);
            }

            // Stays empty when the renewal price is zero, so a free renewal is marked paid with an
            // empty transaction id.
            var transactionId = "";
            // RenewalPrice is dereferenced after the null-forgiving operator. If it is null an
            // exception is thrown, and the catch block turns it into the renewal-charge failure
            // message.
            if (getSubscriptionResult.Value.RenewalPrice!.Value > Decimal.Zero)
            {
                // The gateway is read back from the order just created, which took it from the
                // subscription's previous order. If GetOrder fails, Value is null and the
                // exception is caught below.
                var getOrderResult = await _orderService.GetOrder(createOrderResult.Value!.EntityId);
                var paymentGateway = getOrderResult.Value!.PaymentGateway;
                // The charge uses the subscription's PaymentCustomerId and passes the new order
                // id, so the gateway charge can be tied to this order.
                var paymentResult = await _paymentGatewayFactory.GetPaymentGatewayService(paymentGateway).ChargeCustomerForRenewal(getSubscriptionResult.Value.PaymentCustomerId, getSubscriptionResult.Value.RenewalPrice.Value, createOrderResult.Value!.EntityId);
                if (!paymentResult.IsSuccess)
                {
                    return Result.Failure<PaymentResultDto>(paymentResult.Errors, paymentResult.Message);
                }

                transactionId = paymentResult.Value!.TransactionId;
            }

            // A failure to mark the order paid is only logged here; the subscription is still
            // renewed, because the charge has already succeeded at this point.
            var setAsPaidResult = await _orderService.SetSubscriptionOrderAsPaid(createOrderResult.Value!.EntityId, subscriptionId, transactionId, getSubscriptionResult.Value.PaymentCustomerId);
            if (!setAsPaidResult.IsSuccess)
            {
                _logger.LogError("Auto renewal payment failed to set the order {OrderId} as paid while the payment was successful!", createOrderResult.Value.EntityId);
            }

            var renewResult = await _subscriptionService.RenewSubscription(subscriptionId);
            if (!renewResult.IsSuccess)
            {
                _logger.LogError("Auto renewal payment failed for the subscription {SubscriptionId} while the payment with order {OrderId} was successful!", subscriptionId, createOrderResult.Value.EntityId);
                return Result.Failure<PaymentResultDto>(renewResult.Errors, renewResult.Message);
            }

            _logger.LogInformation("Auto renewal payment was successful for the subscription {SubscriptionId} with order {OrderId}", subscriptionId, createOrderResult.Value.EntityId);
            // No redirect is needed because the charge already happened server-side, so
            // RedirectUrl is empty and the state is Completed.
            return Result.Success<PaymentResultDto>(new PaymentResultDto
            {
                OrderId = createOrderResult.Value.EntityId,
                Status = PaymentState.Completed,
                RedirectUrl = "",
                IsSubscriptionOrder = true
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to process the renewal payment for subscriptionId {SubscriptionId}", subscriptionId);
            return Result.Failure<PaymentResultDto>(_localizer[PaymentResource.ChargeCustomerForRenewal_Failed]);
        }
    }

    /// <summary>
    /// Renews a subscription at the user's request. A zero renewal price settles at once, with
    /// empty transaction and customer ids, and returns Completed. A non-zero price opens a checkout
    /// session and returns RedirectRequired, and the subscription is renewed only later, when
    /// VerifyPayment confirms the session. A given paymentGateway overrides the gateway of the
    /// subscription's earlier order.
    /// </summary>
    public async Task<Result<PaymentResultDto>> ProcessManualRenewalPayment(string subscriptionId, PaymentGateway? paymentGateway = null, Dictionary<string, string>? customOrderAttributes = null)
    {
        try
        {
            var getSubscriptionResult = await _subscriptionService.GetSubscription(subscriptionId);
            if (!getSubscriptionResult.IsSuccess)
            {
                _logger.LogError("Manual renewal payment failed because the subscription with id {SubscriptionId} was not found!", subscriptionId);
                return Result.Failure<PaymentResultDto>(getSubscriptionResult.Errors, getSubscriptionResult.Message);
            }

            if (!getSubscriptionResult.Value!.RenewalIsAllowed)
            {
                _logger.LogError("Manual renewal payment failed because the subscription with id {SubscriptionId} is not active anymore and can't be renewed!", subscriptionId);
                return Result.Failure<PaymentResultDto>(_localizer[PaymentResource.Subscription_Not_Allowed_To_Renew]);
            }

            var createOrderResult = await CreateSubscriptionRenewalOrder(getSubscriptionResult.Value!, paymentGateway, customOrderAttributes);
            if (!createOrderResult.IsSuccess)
            {
                _logger.LogError("Manual renewal payment failed for the subscription with id {SubscriptionId} because the order creation failed!", subscriptionId);
                return Result.Failure<PaymentResultDto>(createOrderResult.Errors, createOrderResult.Message);
            }

            // As in the auto-renewal path, a null RenewalPrice throws here and ends in the catch
            // block's Manual_Renewal_Failed message.
            if (getSubscriptionResult.Value.RenewalPrice!.Value == Decimal.Zero)
            {
                // A failed mark-as-paid is logged but does not stop the renewal below.
                var setAsPaidResult = await _orderService.SetSubscriptionOrderAsPaid(createOrderResult.Value!.EntityId, subscriptionId, "", "");
                if (!setAsPaidResult.IsSuccess)
                {
                    _logger.LogError("Failed to set the subscription order {OrderId} as paid!", createOrderResult.Value.EntityId);
                }

                var renewResult = await _subscriptionService.RenewSubscription(subscriptionId);
                if (!renewResult.IsSuccess)
                {
                    _logger.LogError("Failed to renew the subscription {SubscriptionId} while verifying the free payment for order {OrderId}!", subscriptionId, createOrderResult.Value.EntityId);
                    return Result.Failure<PaymentResultDto>(renewResult.Errors, renewResult.Message);
                }

                _logger.LogInformation("Manual renewal payment process was successful for the subscription {SubscriptionId} with order {OrderId}", subscriptionId, createOrderResult.Value.EntityId);
                return Result.Success<PaymentResultDto>(new PaymentResultDto
                {
                    OrderId = createOrderResult.Value.EntityId,
                    Status = PaymentState.Completed,
                    IsSubscriptionOrder = true
                });
            }

            // These lookups gather the email and product name shown on the gateway's checkout page
            // for the renewal.
            var userEmail = await _userService.GetEmailByUserId(getSubscriptionResult.Value!.UserId);
            var planDisplayName = await _planService.GetPlanDisplayNameById(getSubscriptionResult.Value.PlanId);
            var getOrderResult = await _orderService.GetOrder(createOrderResult.Value!.EntityId);
            // If the order cannot be read back, PaymentGateway.None is passed to the factory
            // instead of failing here.
            var getOrderResultPaymentGateway = getOrderResult.IsSuccess ? getOrderResult.Value!.PaymentGateway : PaymentGateway.None;
            // When the plan has no display name (null, empty or whitespace), the subscription's
            // PlanSystemName is used as the checkout item name instead.
            var createCheckoutSessionResult = await _paymentGatewayFactory.GetPaymentGatewayService(getOrderResultPaymentGateway).CreateCheckoutSession(createOrderResult.Value.EntityId, getSubscriptionResult.Value.RenewalPrice.Value, userEmail,
                planDisplayName.IsNullOrEmptyOrWhiteSpace() ? getSubscriptionResult.Value.PlanSystemName : planDisplayName!);

            if (!createCheckoutSessionResult.IsSuccess)
            {
                return Result.Failure<PaymentResultDto>(createCheckoutSessionResult.Errors, createCheckoutSessionResult.Message);
            }

            // Storing the session id on the order lets VerifyPayment find this renewal order later
            // by GetOrderBySessionId.
            var setOrderSessionIdResult = await _internalOrderService.SetSessionId(createOrderResult.Value.EntityId, createCheckoutSessionResult.Value!.SessionId);
            if (!setOrderSessionIdResult.IsSuccess)
            {
                _logger.LogError("Manual renewal payment failed to set the sessionId {SessionId} for order {OrderId}!", createCheckoutSessionResult.Value.SessionId, createOrderResult.Value.EntityId);
                return Result.Failure<PaymentResultDto>(setOrderSessionIdResult.Errors, setOrderSessionIdResult.Message);
            }

            _logger.LogInformation("Manual renewal payment process was successful for the subscription {SubscriptionId} with order {OrderId}", subscriptionId, createOrderResult.Value.EntityId);
            return Result.Success<PaymentResultDto>(new PaymentResultDto
            {
                OrderId = createOrderResult.Value.EntityId,
                Status = PaymentState.RedirectRequired,
                RedirectUrl = createCheckoutSessionResult.Value.RedirectUrl,
                IsSubscriptionOrder = true
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Manual renewal payment failed for subscription {SubscriptionId}", subscriptionId);
            return Result.Failure<PaymentResultDto>(_localizer[PaymentResource.Manual_Renewal_Failed]);
        }
    }

    /// <summary>
    /// Completes a checkout after the gateway returns the session id. It rejects session ids
    /// already verified, confirms the payment with the order's gateway, and marks the session
    /// verified. Then it applies the order's effect: a product order is marked paid, a renewal
    /// extends its subscription, and a first subscription order creates the subscription from the
    /// order's plan. The gateway's PaymentVerificationModel is returned with OrderType and
    /// SubscriptionId filled in.
    /// </summary>
    public async Task<Result<PaymentVerificationModel>> VerifyPayment(string sessionId)
    {
        try
        {
            // This duplicate check runs first, so a session already verified is rejected before
            // any gateway call or order change.
            var anyOrderByVerifiedSessionId = await _orderRepository.AnyOrderByVerifiedSessionId(sessionId);
            if (anyOrderByVerifiedSessionId)
            {
                _logger.LogWarning("Duplicated sessionId {SessionId} for payment verification! This session is already verified.", sessionId);
                return Result.Failure<PaymentVerificationModel>(_localizer[PaymentResource.Payment_Verification_Duplicated_SessionId]);
            }

            var getOrderResult = await _orderService.GetOrderBySessionId(sessionId);
            if (!getOrderResult.IsSuccess || getOrderResult.Value == null)
            {
                _logger.LogError("Order not found for sessionId {SessionId} during payment verification", sessionId);
                return Result.Failure<PaymentVerificationModel>(_localizer[PaymentResource.Payment_Verification_Error]);
            }

            // The gateway is chosen from the stored order, not from the caller, so verification
            // uses the same gateway that created the session.
            var paymentVerificationResult = await _paymentGatewayFactory.GetPaymentGatewayService(getOrderResult.Value.PaymentGateway).VerifyPayment(sessionId);
            if (!paymentVerificationResult.IsSuccess)
            {
                return Result.Failure<PaymentVerificationModel>(paymentVerificationResult.Errors, paymentVerificationResult.Message);
            }

            // OrderType comes from the stored order, because the gateway result is given only the
            // order type copied here.
            paymentVerificationResult.Value!.OrderType = getOrderResult.Value.OrderType;
            // The session is marked verified before the order is paid or the subscription changed.
            // Once this succeeds, a repeated call is stopped by the duplicate check even if a
            // later step fails; a failure here is only logged.
            var setVerifiedSessionIdResult = await _internalOrderService.VerifySessionId(paymentVerificationResult.Value.OrderId);
            if (!setVerifiedSessionIdResult.IsSuccess)
            {
                _logger.LogError("Failed to set the sessionId {SessionId} as verified for order {OrderId}", sessionId, paymentVerificationResult.Value.OrderId);
            }

            // Product orders return from inside this branch; both subscription branches fall
            // through to the shared mark-as-paid step below.
            if (getOrderResult.Value.OrderType == OrderType.Product)
            {
                var setPaymentOrderAsPaidResult = await _orderService.SetProductOrderAsPaid(paymentVerificationResult.Value.OrderId, paymentVerificationResult.Value.TransactionId, paymentVerificationResult.Value.CustomerId);

                if (!setPaymentOrderAsPaidResult.IsSuccess)
                {
                    _logger.LogError("Failed to set the product order {OrderId} as paid while verifying the payment!", paymentVerificationResult.Value.OrderId);
                    return Result.Failure<PaymentVerificationModel>(setPaymentOrderAsPaidResult.Errors, setPaymentOrderAsPaidResult.Message);
                }

                return paymentVerificationResult;
            }
            else if (getOrderResult.Value.OrderType == OrderType.SubscriptionRenewal)
            {
                // The renewal order carries the id of the subscription it renews. That id is
                // copied onto the result so the shared mark-as-paid step below links the order to
                // it.
                paymentVerificationResult.Value.SubscriptionId = getOrderResult.Value.SubscriptionId!;
                var renewResult = await _subscriptionService.RenewSubscription(paymentVerificationResult.Value.SubscriptionId);
                if (!renewResult.IsSuccess)
                {
                    _logger.LogError("Failed to renew the subscription {SubscriptionId} while verifying the payment for order {OrderId}!", paymentVerificationResult.Value.SubscriptionId, paymentVerificationResult.Value.OrderId);
                    return Result.Failure<PaymentVerificationModel>(renewResult.Errors, renewResult.Message);
                }
            }
            else if (getOrderResult.Value.OrderType == OrderType.Subscription)
            {
                var getPlanResult = await _planService.GetPlanById(getOrderResult.Value.PlanId!);
                if (!getPlanResult.IsSuccess)
                {
                    _logger.LogError("Failed to get the plan with id {PlanId} while verifying the payment for order {OrderId}!", getOrderResult.Value.PlanId, getOrderResult.Value.Id);
                    return Result.Failure<PaymentVerificationModel>(getPlanResult.Errors, getPlanResult.Message);
                }

                // The subscription takes its billing cycle, recurring price and grace period from
                // the plan as it is now. Its attributes come from the order, which already holds
                // the merged custom and payment attributes, and the customer id is the one the
                // gateway returned.
                var createSubscriptionResult = await _subscriptionService.CreateSubscription(getOrderResult.Value.UserId!, getPlanResult.Value!.Id, getPlanResult.Value.BillingCycle,
                                                                    getPlanResult.Value.EffectiveRecurringPrice, getPlanResult.Value.GracePeriodDays, getOrderResult.Value.Attributes,
                                                                    paymentVerificationResult.Value.CustomerId);
                if (!createSubscriptionResult.IsSuccess)
                {
                    _logger.LogError("Failed to create the subscription for order {OrderId} while verifying the payment!", getOrderResult.Value.Id);
                    return Result.Failure<PaymentVerificationModel>(createSubscriptionResult.Errors, createSubscriptionResult.Message);
                }

                paymentVerificationResult.Value.SubscriptionId = createSubscriptionResult.Value!.EntityId;
            }

            // Reached for both subscription order types. A failure here is only logged, because
            // the subscription has already been created or renewed.
            var setSubscriptionOrderAsPaidResult = await _orderService.SetSubscriptionOrderAsPaid(paymentVerificationResult.Value.OrderId, paymentVerificationResult.Value.SubscriptionId, paymentVerificationResult.Value.TransactionId, paymentVerificationResult.Value.CustomerId);
            if (!setSubscriptionOrderAsPaidResult.IsSuccess)
            {
                _logger.LogError("Failed to set the subscription order {OrderId} as paid while verifying the payment!", paymentVerificationResult.Value.OrderId);
            }

            return paymentVerificationResult;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to verify the payment for sessionId {SessionId}", sessionId);
            return Result.Failure<PaymentVerificationModel>(_localizer[PaymentResource.Payment_Verification_Error]);
        }
    }

    /// <summary>
    /// Settles an order whose first price is zero without any gateway call. A subscription order
    /// first creates the subscription with an empty customer id and then marks the order paid
    /// against it. A product order is simply marked paid with empty transaction and customer ids. A
    /// failure in either step is returned, but the order created earlier stays in place.
    /// </summary>
    private async Task<Result<PaymentResultDto>> ProcessFreePayment(string userId, string orderId, GetPlanContractDto plan, bool isSubscriptionOrder, Dictionary<string, string> customAttributes)
    {
        if (isSubscriptionOrder)
        {
            // plan.Attributes already holds the custom and payment attributes, because
            // GetSubscriptionOrderDto reassigned them on this same plan object; customAttributes
            // are merged into it once more here.
            var subscriptionResult = await _subscriptionService.CreateSubscription(userId, plan!.Id, plan.BillingCycle, plan.EffectiveRecurringPrice, plan.GracePeriodDays,
                                                                plan.Attributes.Merge(customAttributes),
                                                                "");
            if (!subscriptionResult.IsSuccess)
            {
                _logger.LogError("Failed to create the subscription for order {OrderId} while Processing free payment!", orderId);
                return Result.Failure<PaymentResultDto>(subscriptionResult.Errors, subscriptionResult.Message);
            }

            var setSubscriptionOrderAsPaidResult = await _orderService.SetSubscriptionOrderAsPaid(orderId, subscriptionResult.Value!.EntityId, "", "");
            if (!setSubscriptionOrderAsPaidResult.IsSuccess)
            {
                _logger.LogError("Failed to set the subscription order {OrderId} as paid while Processing free payment!", orderId);
                return Result.Failure<PaymentResultDto>(setSubscriptionOrderAsPaidResult.Errors, setSubscriptionOrderAsPaidResult.Message);
            }
        }
        else
        {
            var setOrderAsPaidResult = await _orderService.SetProductOrderAsPaid(orderId, "", "");
            if (!setOrderAsPaidResult.IsSuccess)
            {
                _logger.LogError("Failed to set the product order {OrderId} as paid while Processing free payment!", orderId);
                return Result.Failure<PaymentResultDto>(setOrderAsPaidResult.Errors, setOrderAsPaidResult.Message);
            }
        }

        _logger.LogInformation("Free payment verification was successful for the order {OrderId}", orderId);
        return Result.Success<PaymentResultDto>(new PaymentResultDto
        {
            OrderId = orderId,
            Status = PaymentState.Completed,
            RedirectUrl = "",
            IsSubscriptionOrder = isSubscriptionOrder
        });
    }

    /// <summary>
    /// Opens a checkout session for the plan's FirstOrderPrice with the request's gateway and
    /// stores the session id on the order. The caller gets RedirectRequired and the gateway's
    /// RedirectUrl; the payment is only settled later by VerifyPayment.
    /// </summary>
    private async Task<Result<PaymentResultDto>> ProccessNotFreePayment(string orderId, GetPlanContractDto plan, string userEmail, bool isSubscriptionOrder, PaymentGateway paymentGateway)
    {
        // Unlike the manual renewal path, plan.DisplayName is passed as it is, with no fallback to
        // a system name.
        var createCheckoutSessionResult = await _paymentGatewayFactory.GetPaymentGatewayService(paymentGateway).CreateCheckoutSession(orderId, plan.FirstOrderPrice, userEmail, plan.DisplayName);
        if (!createCheckoutSessionResult.IsSuccess)
        {
            return Result.Failure<PaymentResultDto>(createCheckoutSessionResult.Errors, createCheckoutSessionResult.Message);
        }

        // Without this stored session id, VerifyPayment could not find the order and would return
        // Payment_Verification_Error.
        var setOrderSessionIdResult = await _internalOrderService.SetSessionId(orderId, createCheckoutSessionResult.Value!.SessionId);
        if (!setOrderSessionIdResult.IsSuccess)
        {
            _logger.LogError("Failed to set the sessionId {SessionId} for order {OrderId}!", createCheckoutSessionResult.Value.SessionId, orderId);
            return Result.Failure<PaymentResultDto>(setOrderSessionIdResult.Errors, setOrderSessionIdResult.Message);
        }

        _logger.LogInformation("Payment verification was successful for the order {OrderId}", orderId);
        return Result.Success<PaymentResultDto>(new PaymentResultDto
        {
            OrderId = orderId,
            Status = PaymentState.RedirectRequired,
            RedirectUrl = createCheckoutSessionResult.Value.RedirectUrl,
            IsSubscriptionOrder = isSubscriptionOrder
        });
    }

    private async Task<Result<CommandResult>> CreateSubscriptionOrder(string userId, GetPlanContractDto plan, Dictionary<string, string> customOrderAttributes, PaymentGateway paymentGateway)
    {
        var dto = GetSubscriptionOrderDto(userId, plan, customOrderAttributes, paymentGateway);
        return await _orderService.CreateSubscriptionOrder(dto);
    }

    /// <summary>
    /// Builds the renewal order's data, which can take plan and order lookups, and then creates the
    /// order through the order service.
    /// </summary>
    private async Task<Result<CommandResult>> CreateSubscriptionRenewalOrder(GetSubscriptionContractDto subscriptionDto, PaymentGateway? paymentGateway, Dictionary<string, string>? customOrderAttributes)
    {
        var createOrderDto = await GetSubscriptionRenewalOrder(subscriptionDto, paymentGateway, customOrderAttributes);
        return await _orderService.CreateSubscriptionRenewalOrder(createOrderDto);
    }

    private async Task<Result<CommandResult>> CreateProductOrder(string userId, GetPlanContractDto plan, Dictionary<string, string> customOrderAttributes, PaymentGateway paymentGateway)
    {
        var dto = GetProductOrderDto(userId, plan, customOrderAttributes, paymentGateway);
        return await _orderService.CreateProductOrder(dto);
    }

    /// <summary>
    /// Merges the custom attributes into plan.Attributes and adds payment attributes, assigning the
    /// result back to the caller's plan object so later steps see it. The order keeps the plan's
    /// list and discounted prices alongside the Price charged now, which is FirstOrderPrice.
    /// </summary>
    private CreateSubscriptionOrderDto GetSubscriptionOrderDto(string userId, GetPlanContractDto plan, Dictionary<string, string>? customOrderAttributes, PaymentGateway paymentGateway)
    {
        plan.Attributes = plan.Attributes.Merge(customOrderAttributes);
        plan.Attributes = AddPaymentAttributes(plan.Attributes, paymentGateway);
        return new CreateSubscriptionOrderDto
        {
            Attributes = plan.Attributes,
            DiscountId = plan.DiscountId,
            PaymentGateway = paymentGateway,
            PlanId = plan.Id,
            UserId = userId,
            Price = plan.FirstOrderPrice,
            PlanOneTimePrice = plan.OneTimePrice,
            DiscountedOneTimePrice = plan.DiscountedOneTimePrice,
            PlanRecurringPrice = plan.RecurringPrice,
            DiscountedRecurringPrice = plan.DiscountedRecurringPrice
        };
    }

    /// <summary>
    /// The renewal order's price is the subscription's RenewalPrice, not a plan price, and no
    /// discount id is set. When the plan lookup fails, the plan's attributes are simply not merged
    /// and the order is still built.
    /// </summary>
    private async Task<CreateSubscriptionRenewalOrderDto> GetSubscriptionRenewalOrder(GetSubscriptionContractDto subscriptionDto, PaymentGateway? paymentGateway, Dictionary<string, string>? customOrderAttributes)
    {
        var getPlanResult = await _planService.GetPlanById(subscriptionDto.PlanId);
        if (getPlanResult.IsSuccess)
        {
            customOrderAttributes = customOrderAttributes.Merge(getPlanResult.Value?.Attributes);
        }

        PaymentGateway getOrderResultPaymentGateway;
        // With no gateway given, as on the auto-renewal path, the gateway of the order already
        // tied to this subscription is reused. If that order is not found, PaymentGateway.None is
        // used.
        if (paymentGateway == null)
        {
            var getOrderResult = await _orderService.GetOrderBySubscriptionId(subscriptionDto.Id);
            getOrderResultPaymentGateway = getOrderResult.IsSuccess && getOrderResult.Value != null ? getOrderResult.Value.PaymentGateway : PaymentGateway.None;
        }
        else
        {
            getOrderResultPaymentGateway = paymentGateway.Value;
        }
        customOrderAttributes = AddPaymentAttributes(customOrderAttributes, getOrderResultPaymentGateway);
        return new CreateSubscriptionRenewalOrderDto
        {
            Attributes = customOrderAttributes,
            PaymentGateway = getOrderResultPaymentGateway,
            PlanId = subscriptionDto.PlanId,
            UserId = subscriptionDto.UserId,
            Price = subscriptionDto.RenewalPrice!.Value,
            SubscriptionId = subscriptionDto.Id
        };
    }

    /// <summary>
    /// Built the same way as the subscription order DTO, including the reassignment of
    /// plan.Attributes on the caller's plan object.
    /// </summary>
    private CreateProductOrderDto GetProductOrderDto(string userId, GetPlanContractDto plan, Dictionary<string, string>? customOrderAttributes, PaymentGateway paymentGateway)
    {
        plan.Attributes = plan.Attributes.Merge(customOrderAttributes);
        plan.Attributes = AddPaymentAttributes(plan.Attributes, paymentGateway);
        return new CreateProductOrderDto
        {
            Attributes = plan.Attributes,
            DiscountId = plan.DiscountId,
            PaymentGateway = paymentGateway,
            PlanId = plan.Id,
            UserId = userId,
            Price = plan.FirstOrderPrice,
            PlanOneTimePrice = plan.OneTimePrice,
            DiscountedOneTimePrice = plan.DiscountedOneTimePrice,
            PlanRecurringPrice = plan.RecurringPrice,
            DiscountedRecurringPrice = plan.DiscountedRecurringPrice
        };
    }

    /// <summary>
    /// Writes the current culture name and the configured currency code into the attributes. It
    /// fills in the given dictionary and returns it, or a new one when null is passed, and
    /// overwrites any existing keys with the same names.
    /// </summary>
    private Dictionary<string, string> AddPaymentAttributes(Dictionary<string, string>? attributes, PaymentGateway paymentGateway)
    {
        if (attributes == null)
        {
            attributes = [];
        }

        attributes["Culture"] = _culture.GetCurrentCultureName()!;
        // Reading a missing settings section throws here. In the public methods the catch blocks
        // turn that into a failure Result.
        attributes["Currency"] = _settingAccessorService.Settings!.Payment!.Currency!.Code!;

        // Only for this gateway value is a currency-to-toman rate from the settings also stored,
        // as text, on the order.
        if (paymentGateway == PaymentGateway.Zarinpal)
        {
            attributes["ZarinpalCurrencyToTomanRate"] = _settingAccessorService.Settings!.Payment!.Zarinpal!.CurrencyToTomanRate.ToString();
        }

        return attributes;
    }
}
